/*
 * Holds SDK settings: nullable flags for IDFA and Android ID use, plus per-platform API keys;
 * every field starts null.
 */
using UnityEngine;
using LitJson;

namespace Batch
{
    public class Config {
        public bool? CanUseIDFA;
        public bool? CanUseAndroidID;

        public string AndroidAPIKey;
        public string IOSAPIKey;

        public Config() {
            CanUseIDFA = null;
            CanUseAndroidID = null;

            AndroidAPIKey = null;
            IOSAPIKey = null;
        }
    }
}

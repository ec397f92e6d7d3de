/*
 * Keeps a discontinued ads API compiling: the constructors ignore their placement, Display only
 * raises NoAdDisplayed when it has a subscriber, and Ad adds nothing to Interstitial. Warning 0618
 * is disabled around both so their uses of obsolete members build without warnings.
 */
using UnityEngine;
using System;
using Batch.Internal;

namespace Batch
{
    #pragma warning disable 0618
    [Obsolete("Batch Ads has been discontinued")]
    public class Interstitial {

        public EventHandler NoAdDisplayed;
        public EventHandler AdDisplayed;
        public EventHandler AdClosed;
        public EventHandler AdCancelled;
        public EventHandler AdClicked;

        [Obsolete("Batch Ads has been discontinued")]
        public Interstitial(string placement)
		{}


        public void Display() {
            if (NoAdDisplayed != null) {
                NoAdDisplayed(this, EventArgs.Empty);
            }
        }
    }

    [Obsolete("Batch Ads has been discontinued")]
    public class Ad : Interstitial
    {
        [Obsolete("Batch Ads has been discontinued")]
        public Ad(string placement) : base(placement)
        {}
    }
    #pragma warning restore 0618
}

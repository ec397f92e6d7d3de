using System.Collections;
using UnityEngine;

namespace Galnovia.Interfaces
{
    /// <summary>
    /// An object that can run coroutines for code that is not a MonoBehaviour, such as the IAPs
    /// managers.
    /// </summary>
    public interface ICoroutable
    {
        Coroutine StartCoroutine(IEnumerator routine);

        void StopCoroutine(Coroutine routine);

        void StopAllCoroutines();
    }
}

/*
 * Sends its object back to the pool once a set time has passed after each enable, counting scaled
 * frame time, so slow motion stretches the wait.
 */
using System.Collections;
using UnityEngine;

namespace Commons.Tools {
    public class DestroyAfterTimer : MonoBehaviour {
        [SerializeField] private float timeToDeSpawn = 10f;
        
        private Coroutine _timerCoroutine;
        
        private void OnEnable() {
            _timerCoroutine = StartCoroutine(ReturnToPoolAfterTime());
        }

        private IEnumerator ReturnToPoolAfterTime() {
            float elapsedTime = 0f;
            while(elapsedTime < timeToDeSpawn) {
                elapsedTime += Time.deltaTime;
                yield return null;
            }
            // Passes this component to the pool's Recycle.
            PoolManager.Instance.Recycle(this);
        }
    }
}

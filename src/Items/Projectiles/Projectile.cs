/*
 * A pooled projectile view with its sprite and shadow; Recycle notifies OnRecycle subscribers,
 * then returns the object to PoolManager.
 */
using System;
using Commons.Tools;
using UnityEngine;

namespace Items.Projectiles
{
    public class Projectile : MonoBehaviour
    {
        public SpriteRenderer spriteRenderer;
        public Transform shadow;
        public event Action<Projectile> OnRecycle;
        
        public void Recycle()
        {
            OnRecycle?.Invoke(this);
            PoolManager.Instance.Recycle(this);
        }
    }
}

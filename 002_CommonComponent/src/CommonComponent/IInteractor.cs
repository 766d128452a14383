using UnityEngine;

namespace CommonComponent
{
    /// <summary>
    /// A controller's touch volume: the collider exists while the interactor is enabled.
    /// </summary>
    public abstract class IInteractor : MonoBehaviour
    {
        protected abstract void CreateCollider();
        protected abstract void DestroyCollider();

        protected virtual void OnEnable()
        {
            CreateCollider();
        }

        protected virtual void OnDisable()
        {
            DestroyCollider();
        }
    }
}

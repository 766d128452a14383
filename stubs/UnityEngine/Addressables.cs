// Stand-in for Unity's Addressables package (AssetReference, AsyncOperationHandle<T>): an address
// names an asset file under Resources/, read as Resources.Load reads it; the handle reports done in
// the next frame.
using System.Collections;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.AddressableAssets
{
    [System.Serializable]
    public class AssetReference
    {
        [SerializeField] private string address;

        public AsyncOperationHandle<TObject> LoadAssetAsync<TObject>()
        {
            var handle = new AsyncOperationHandle<TObject>(Resources.LoadAsync(address, typeof(TObject)));
            if (handle.Result == null) Debug.LogError("InvalidKeyException: No asset at address " + address);
            return handle;
        }
    }
}

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    /// <summary>Yieldable in a coroutine: it waits while the load is not done.</summary>
    public class AsyncOperationHandle<TObject> : IEnumerator
    {
        private readonly ResourceRequest request;

        internal AsyncOperationHandle(ResourceRequest request) { this.request = request; }

        public TObject Result { get { return request.asset is TObject t ? t : default(TObject); } }

        public object Current { get { return null; } }
        public bool MoveNext() { return !request.isDone; }
        public void Reset() { }
    }
}

// Stand-in for Unity's Addressables package (AssetReference, AsyncOperationHandle<T>): an address
// names an asset file under Resources/, read as Resources.Load reads it; the handle reports done in
// the next frame. A reference holds its load, and hands the same handle out again, until
// ReleaseAsset unloads the asset.
using System.Collections;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.AddressableAssets
{
    [System.Serializable]
    public class AssetReference
    {
        [SerializeField] private string address;
        private ResourceRequest loaded;

        public AsyncOperationHandle<TObject> LoadAssetAsync<TObject>()
        {
            loaded = loaded ?? Resources.LoadAsync(address, typeof(TObject));
            var handle = new AsyncOperationHandle<TObject>(loaded);
            if (handle.Result == null) Debug.LogError("InvalidKeyException: No asset at address " + address);
            return handle;
        }

        public void ReleaseAsset()
        {
            if (loaded != null && loaded.asset != null) Resources.UnloadAsset(loaded.asset);
            loaded = null;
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

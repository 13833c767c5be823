namespace PureMVC.Interfaces
{
	/// <summary>
	/// A named data holder kept by the Model, which calls OnRegister and OnRemove.
	/// </summary>
	public interface IProxy
    {
        /// <summary>
        /// Get this <c>Proxy</c> instance's name.
        /// </summary>
        string ProxyName { get; }

        /// <summary>
        /// Set this <c>Proxy</c> instance's data.
        /// </summary>
        object Data { get; set; }

        /// <summary>
        /// Called by the <c>Model</c> when the <c>Proxy</c> is registered.
        /// </summary>
        void OnRegister();

        /// <summary>
        /// Called by the <c>Model</c> when the <c>Proxy</c> is removed.
        /// </summary>
        void OnRemove();
    }
}

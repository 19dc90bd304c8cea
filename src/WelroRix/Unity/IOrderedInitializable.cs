namespace WelroRix.Unity
{
    /// <summary>
    /// Initialized by an OrderedInitializer instead of Awake and Start: each step calls the
    /// callback when it is done, and the next initializable waits for it.
    /// </summary>
    public interface IOrderedInitializable
    {
        void OrderedAwake(OrderedInitializer.InitializationCallback _finishedCallback);
        void OrderedStart(OrderedInitializer.InitializationCallback _finishedCallback);
    }
}

using Victoria.DelegateApp.Portable.Infrastructure.Enums;

namespace Victoria.DelegateApp.Portable.Infrastructure.Messages
{
    /// <summary>
    /// Data fetched by a service, with the action that fetched it (replace or append).
    /// </summary>
    public class DataReceivedMessage<T>
    {
        public T Data { get; private set; }
        public FetchAction Action { get; private set; }

        public DataReceivedMessage(T data, FetchAction action)
        {
            Data = data;
            Action = action;
        }
    }
}

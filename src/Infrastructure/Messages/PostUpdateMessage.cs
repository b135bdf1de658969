using Victoria.DelegateApp.Portable.Infrastructure.Enums;
using Victoria.DelegateApp.Portable.Models;

namespace Victoria.DelegateApp.Portable.Infrastructure.Messages
{
    /// <summary>
    /// A post that was created or changed (UpdateItem) or deleted (DeleteItem).
    /// </summary>
    public class PostUpdateMessage
    {
        public PostDto PostDto { get; private set; }
        public FetchAction Action { get; private set; }

        public PostUpdateMessage(PostDto postDto, FetchAction action)
        {
            PostDto = postDto;
            Action = action;
        }
    }
}

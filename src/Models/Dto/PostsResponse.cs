using System.Collections.Generic;

namespace Victoria.DelegateApp.Portable.Models.Dto
{
    /// <summary>
    /// One page of the news feed. Results starts empty.
    /// </summary>
    public class PostsResponse
    {
        public List<PostDto> Results { get; set; }
        public bool HasMore { get; set; }

        public PostsResponse()
        {
            Results = new List<PostDto>();
        }
    }
}

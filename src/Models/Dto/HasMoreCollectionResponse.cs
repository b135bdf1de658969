using System.Collections.Generic;

namespace Victoria.DelegateApp.Portable.Models.Dto
{
    /// <summary>
    /// One page of results. HasMore says whether another page can be asked for. Results starts
    /// empty.
    /// </summary>
    public class HasMoreCollectionResponse<T>
    {
        public List<T> Results { get; set; }
        public bool HasMore { get; set; }

        public HasMoreCollectionResponse()
        {
            Results = new List<T>();
        }
    }
}

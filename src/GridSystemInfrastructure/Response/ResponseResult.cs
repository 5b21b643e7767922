/*
 * API response wrappers: a Warning flag, a generic subclass that adds Data, and a page of items
 * with its total count.
 */
namespace GridSystemInfrastructure.Response
{
    public class ResponseResult
    {
        public bool Warning { get; set; }
    }

    public class ResponseResult<T> : ResponseResult
    {
        public T Data { get; set; }
    }

    public class QueryResultResponse<T>
    {
        /// <summary>
        /// Items starts as an empty list, so a new response never has a null collection.
        /// </summary>
        public List<T> Items { get; set; } = new();
        public int TotalItems { get; set; }
    }
}

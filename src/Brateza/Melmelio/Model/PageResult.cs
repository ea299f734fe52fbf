/*
 * Generic paging wrapper that holds one page of items in Datas, with Count and PageCount
 * alongside; it has no logic.
 */
namespace Brateza.Melmelio.Model
{
    public class PageResult<T>
    {

        #region Public Properties (3) 

        public int Count { get; set; }

        public T[] Datas { get; set; }

        public int PageCount { get; set; }

        #endregion Public Properties 

    }
}

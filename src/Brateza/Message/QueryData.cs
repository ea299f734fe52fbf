using System;
using Brateza.Melmelio.Model;

namespace Brateza.Message
{
    /// <summary>
    /// Asks for one page of data; onData receives it when it arrives.
    /// </summary>
    public delegate void QueryData<T>(int pageIndex, int pageSize, Action<PageResult<T>> onData);
}

/*
 * Extends the byte-buffer contract with a typed list of parsed table pages.
 */
using System.Collections.Generic;

namespace CalvaTo.FileParsers.Table.Interfaces
{
    public interface IFormat<TTablePage>
    : IFormat
    where TTablePage : ITablePage
    {
        List<TTablePage> TablePages { get; }
    }
}

/*
 * Table formats add a list of parsed pages of a chosen ITablePage type.
 */
using CalvaTo.FileParsers.Interfaces;
using System.Collections.Generic;

namespace CalvaTo.FileParsers.Table.Interfaces
{
    public interface ITableFormat<TTablePage> : CalvaTo.FileParsers.Interfaces.IFormat where TTablePage : ITablePage
    {
        List<TTablePage> TablePages { get; }
    }
}

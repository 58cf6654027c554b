using System;
using System.Collections;
using System.ComponentModel;

namespace BelneLia.PIMS.AO.XLPTCViewer
{
    /// <summary>
    /// Orders DataRows for the grid's CustomSort; Descending reverses the order.
    /// </summary>
    public abstract class RowSorter : IComparer
    {
        private readonly int direction;

        protected RowSorter(ListSortDirection direction)
        {
            this.direction = direction == ListSortDirection.Descending ? -1 : 1;
        }

        public int Compare(object x, object y)
        {
            return this.direction * this.CompareRows((DataRow)x, (DataRow)y);
        }

        protected abstract int CompareRows(DataRow x, DataRow y);
    }

    public class NameSorter : RowSorter
    {
        public NameSorter(ListSortDirection direction) : base(direction)
        {
        }

        protected override int CompareRows(DataRow x, DataRow y)
        {
            return String.Compare(x.Name, y.Name);
        }
    }

    /// <summary>
    /// A missing Cost sorts before any number.
    /// </summary>
    public class CostSorter : RowSorter
    {
        public CostSorter(ListSortDirection direction) : base(direction)
        {
        }

        protected override int CompareRows(DataRow x, DataRow y)
        {
            return Nullable.Compare(x.Cost, y.Cost);
        }
    }

    /// <summary>
    /// Compares the rows' values under one column; a missing value sorts before any number.
    /// </summary>
    public class ByColumnSorter : RowSorter
    {
        private readonly string column;

        public ByColumnSorter(ListSortDirection direction, string column) : base(direction)
        {
            this.column = column;
        }

        protected override int CompareRows(DataRow x, DataRow y)
        {
            return Nullable.Compare(x[this.column], y[this.column]);
        }
    }
}

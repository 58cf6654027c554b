/*
 * A WPF DataGrid that replaces the built-in column sort with a three-click cycle (ascending,
 * descending, none). The cycle works by setting CustomSort on the default ListCollectionView of
 * ItemsSource. It also finds header controls by walking the visual tree. The constructor hooks the
 * Sorting event, and the handler picks a comparer from the column's SortMemberPath.
 * FindColumnHeader and FindRowHeader both depend on GetVisualChild, so they return null until the
 * template and containers exist.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.ComponentModel;
using System.Windows.Input;
using System.Collections;

namespace BelneLia.PIMS.AO.XLPTCViewer
{
    public class TrancolDataGrid : DataGrid
    {
        public TrancolDataGrid() : base()
        {
            this.Sorting += new DataGridSortingEventHandler(TrancolDataGrid_Sorting);
        }

        /// <summary>
        /// Matches a header whose DataContext is a string equal to columnName. Returns null when no
        /// header matches or the header panel is not yet in the visual tree.
        /// </summary>
        internal Control FindColumnHeader(String columnName)
        {
            DataGridColumnHeadersPresenter columnPresenter = GetVisualChild<DataGridColumnHeadersPresenter>(this);
            if (columnPresenter != null)
            {
                DataGridCellsPanel columnPanel = GetVisualChild<DataGridCellsPanel>(columnPresenter);
                if (columnPanel != null)
                {
                    foreach (DataGridColumnHeader columnHeader in columnPanel.Children)
                    {
                        if (columnHeader.DataContext as string == columnName)
                        {
                            return columnHeader;
                        }
                    }
                }
            }
            return null;
        }

        internal Control FindRowHeader(DataRow source)
        {
            // ContainerFromItem gives null for an item with no generated row, for example one
            // scrolled out of a virtualized view.
            DataGridRow rowHeader = this.ItemContainerGenerator.ContainerFromItem(source) as DataGridRow;
            if (rowHeader != null)
            {
                DataGridCellsPresenter rowPresenter = GetVisualChild<DataGridCellsPresenter>(rowHeader);
                if (rowPresenter != null)
                {
                    // Returns the container at index 0, the cell of the first column in that row.
                    return rowPresenter.ItemContainerGenerator.ContainerFromIndex(0) as Control;
                }
            }
            return null;
        }

        /// <summary>
        /// Searches depth-first: each child is tested before its own descendants, and the first
        /// match wins. Returns null when nothing matches.
        /// </summary>
        public static T GetVisualChild<T>(Visual parent) where T : Visual
        {
            T child = default(T);
            int numVisuals = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < numVisuals; i++)
            {
                Visual v = (Visual)VisualTreeHelper.GetChild(parent, i);
                child = v as T;
                if (child == null)
                {
                    child = GetVisualChild<T>(v);
                }
                if (child != null)
                {
                    break;
                }
            }
            return child;
        }

        private void TrancolDataGrid_Sorting(object sender, DataGridSortingEventArgs e)
        {
            // Shift-click would normally add a secondary sort column. Marking it handled turns it
            // into a no-op, because one CustomSort comparer holds only one order.
            if ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift)
            {
                // this behaviour is not supported by binding
                e.Handled = true;
                return;
            }

            // Only text columns get custom sorting. Other columns keep e.Handled false, so the
            // default sort runs for them.
            DataGridTextColumn textColumn = e.Column as DataGridTextColumn;
            if (textColumn != null)
            {
                e.Handled = true;
                // CustomSort sorts by one column only, so every other column loses its arrow.
                foreach (DataGridColumn column in this.Columns)
                {
                    if (column != textColumn)
                    {
                        column.SortDirection = null;
                    }
                }
                IComparer sorter = null;
                ListSortDirection? sortDir = null;
                // Cycle example: null becomes Ascending, Ascending becomes Descending, and
                // Descending becomes null. On the third click sorter stays null, so assigning it
                // clears CustomSort.
                if (textColumn.SortDirection == null)
                {
                    sortDir = ListSortDirection.Ascending;
                }
                else if(textColumn.SortDirection == ListSortDirection.Ascending)
                {
                    sortDir = ListSortDirection.Descending;
                }
                else
                {
                    textColumn.SortDirection = null;
                }

                // The assignment below casts the default view to ListCollectionView. An
                // ItemsSource whose view is another type would throw InvalidCastException.
                if (sortDir != null)
                {
                    if (textColumn.SortMemberPath == "Name")
                    {
                        textColumn.SortDirection = sortDir;
                        sorter = new NameSorter((ListSortDirection)sortDir);
                    }
                    else if (textColumn.SortMemberPath == "Cost")
                    {
                        textColumn.SortDirection = sortDir;
                        sorter = new CostSorter((ListSortDirection)sortDir);
                    }
                    else
                    {
                        textColumn.SortDirection = sortDir;
                        // The header text is used as the column key, so Header must stringify to
                        // the name ByColumnSorter expects.
                        sorter = new ByColumnSorter((ListSortDirection)sortDir, textColumn.Header.ToString());
                    }
                }

                ((System.Windows.Data.ListCollectionView)System.Windows.Data.CollectionViewSource.GetDefaultView(this.ItemsSource)).CustomSort = sorter;
            }
        }

    }
}

/*
 * Saves a DataGrid's column layout and the sort order of its default collection view as XML, and
 * applies that XML back to a grid. Serialize takes a snapshot in the nested ColumnsState contract
 * and writes it with DataContractSerializer. Deserialize reads it back and matches saved entries
 * to live columns by their DataGridState.ColumnName value. Column entries are stored in display
 * order, so the array position becomes the restored DisplayIndex. Sort descriptions on the view
 * are replaced as a whole.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using System;
using System.IO;
using System.Windows.Data;

namespace ValviRel.DataGridExtensions
{
    public class DataGridStateSerializer
    {
        [DataContract]
        class ColumnsState
        {
            [DataContract]
            internal class Column
            {
                [DataMember]
                public ListSortDirection? SortDirection { get; set; }

                [DataMember]
                public string Name;

                [DataMember]
                public DataGridLengthUnitType UnitType;

                [DataMember]
                public double Value;

                [DataMember]
                public Visibility Visibility;
            }

            [DataContract]
            internal class SortDescription
            {

                [DataMember]
                public string PropertyName { get; set; }

                [DataMember]
                public ListSortDirection Direction { get; set; }
            }

            [DataMember]
            private string _dataGridName;
            [DataMember]
            public List<SortDescription> SortDescriptions { get; set; }
            [DataMember]
            public Column[] DisplayIndexColumnNames { get; set; }

            /// <summary>
            /// Slot i of DisplayIndexColumnNames holds the column shown at position i; for example,
            /// a column dragged to the front has DisplayIndex 0 and lands in slot 0.
            /// </summary>
            public ColumnsState(DataGrid dataGrid)
            {
                this.DisplayIndexColumnNames = new Column[dataGrid.Columns.Count];
                this._dataGridName = dataGrid.Name;

                foreach (var column in dataGrid.Columns)
                {
                    var displayIndex = column.DisplayIndex;
                    var width = column.Width;
                    var visibility = column.Visibility;
                    // Null when no ColumnName was attached; Deserialize skips such entries.
                    var name = (string)column.GetValue(DataGridState.ColumnNameProperty);

                    this.DisplayIndexColumnNames[displayIndex] = new Column
                    {
                        SortDirection = column.SortDirection,
                        Name = name,
                        UnitType = width.UnitType,
                        Visibility = visibility,
                        Value = width.Value
                    };
                }

                // GetDefaultView returns null for a null ItemsSource, and SortDescriptions then
                // stays null.
                var view = CollectionViewSource.GetDefaultView(dataGrid.ItemsSource);
                if (view != null)
                {
                    this.SortDescriptions = new List<SortDescription>();
                    foreach (var sortDescription in view.SortDescriptions)
                    {
                        this.SortDescriptions.Add(new SortDescription() { PropertyName = sortDescription.PropertyName, Direction = sortDescription.Direction });
                    }
                }
            }
        }


        /// <summary>
        /// Returns the XML text, or an empty string on SerializationException, which Deserialize
        /// treats as nothing to restore.
        /// </summary>
        public string Serialize(DataGrid dataGrid)
        {
            var state = new ColumnsState(dataGrid);
            var serializer = new DataContractSerializer(typeof(ColumnsState));
            var sb = new StringBuilder();
            try
            {
                var xmlWriter = XmlWriter.Create(sb);
                serializer.WriteObject(xmlWriter, state);
                // Closing flushes the writer's buffered output into sb before it is read.
                xmlWriter.Close();
            }
            catch (SerializationException)
            {
                return "";
            }

            return sb.ToString();
        }
        /// <summary>
        /// Returns without changing the grid when data is null or empty, cannot be read, or its
        /// root is not a ColumnsState.
        /// </summary>
        public void Deserialize(DataGrid dataGrid, string data)
        {
            if (string.IsNullOrEmpty(data))
            {
                return;
            }

            var reader = XmlReader.Create(new StringReader(data));
            var serializer = new DataContractSerializer(typeof(ColumnsState), new Type[] { typeof(DataGridLength), typeof(DataGridLengthUnitType) });
            ColumnsState columnsState = null;
            object obj;
            try
            {
                obj = serializer.ReadObject(reader);
                if (obj is ColumnsState)
                {
                    columnsState = (ColumnsState)obj;
                }
            }
            catch (SerializationException)
            {
            }

            if(columnsState == null)
            {
                return;
            }

            // Maps each non-empty ColumnName to its live column; if two columns share a name, the
            // later one wins.
            var nameColumnDictionary = new Dictionary<string, DataGridColumn>();
            object value;

            foreach (DataGridColumn column in dataGrid.Columns)
            {
                value = column.GetValue(DataGridState.ColumnNameProperty);
                if (value is string)
                {
                    var name = (string)value;
                    if (string.IsNullOrEmpty(name))
                    {
                        continue;
                    }
                    nameColumnDictionary[name] = column;
                }
            }

            // i is the saved display position; for a saved array [B, A], B gets DisplayIndex 0 and
            // then A gets 1.
            for (var i = 0; i < columnsState.DisplayIndexColumnNames.Length; i++)
            {
                var savedColumn = columnsState.DisplayIndexColumnNames[i];

                if (savedColumn.Name == null || !nameColumnDictionary.ContainsKey(savedColumn.Name))
                {
                    continue;
                }

                // Each column is restored on its own. If a setter throws, for example DisplayIndex
                // being out of range because the grid now has fewer columns, only that column's
                // remaining properties are skipped. Properties set before the failure keep their
                // new values.
                try
                {
                    nameColumnDictionary[savedColumn.Name].SortDirection = savedColumn.SortDirection;
                    nameColumnDictionary[savedColumn.Name].Width = new DataGridLength(savedColumn.Value, savedColumn.UnitType);
                    nameColumnDictionary[savedColumn.Name].DisplayIndex = i;
                    nameColumnDictionary[savedColumn.Name].Visibility = savedColumn.Visibility;
                }
                catch
                {
                    continue;
                }
            }

            var view = CollectionViewSource.GetDefaultView(dataGrid.ItemsSource);
            if (view != null)
            {
                // Existing sorts are cleared first, so the saved list replaces them; with no saved
                // list, the view ends up unsorted.
                view.SortDescriptions.Clear();
                if (columnsState.SortDescriptions != null)
                {
                    foreach (ColumnsState.SortDescription sortDescription in columnsState.SortDescriptions)
                    {
                        view.SortDescriptions.Add(new SortDescription(sortDescription.PropertyName, sortDescription.Direction));
                    }
                }
                // Refresh reapplies the new sort descriptions to the items.
                view.Refresh();
            }
        }
    }
}

/*
 * Two attached properties for a Grid set its column definitions from a bound collection, one
 * column per item, and extend them when the collection reports added items. TargetCollection uses
 * star-sized columns followed by one fixed 20-unit column. TargetCollectionAuto uses auto-sized
 * columns and no trailing column.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;

namespace ValviRel.Views
{
    public class GridFixer
    {
		public static IEnumerable GetTargetCollection(DependencyObject obj)
		{
			return (IEnumerable)obj.GetValue(TargetCollectionProperty);
		}
		
		public static void SetTargetCollection(DependencyObject obj, IEnumerable value)
		{
			obj.SetValue(TargetCollectionProperty, value);
		}
		
		// Using a DependencyProperty as the backing store for TargetCollection.  This enables animation, styling, binding, etc...
		public static readonly DependencyProperty TargetCollectionProperty =
			DependencyProperty.RegisterAttached("TargetCollection", typeof(IEnumerable), typeof(GridFixer), new UIPropertyMetadata((s, e) =>
			{
				// Non-Grid targets are ignored, and the collection-changed handler is attached
				// before the initial column build below.
				var grid = s as Grid;
				if (grid != null) {
					// コレクション変更通知が来たら、元締めを作り替える。
					if(e.NewValue is INotifyCollectionChanged) {
						((INotifyCollectionChanged)e.NewValue).CollectionChanged += (sender, e2)=> {
							var newItems = e2.NewItems;
							// Only notifications that carry NewItems act, so removals and resets
							// leave the columns unchanged. The trailing 20-unit column is removed
							// first and re-added after the new star columns, which keeps it last.
							// For example, three items give four columns, and adding one gives
							// five.
							if (newItems != null) {
								grid.ColumnDefinitions.RemoveAt(grid.ColumnDefinitions.Count - 1);
								foreach(var item in newItems) {
									grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1.0, GridUnitType.Star)});
								}
								grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(20.0)});
							}
						};
					}
					// コレクションを元締めに指定する。
					var newValue = e.NewValue as IEnumerable;
					if (newValue != null) {
						// Any existing columns are replaced, so a grid's own column definitions
						// are lost once a collection is set.
						grid.ColumnDefinitions.Clear();
						foreach(var item in newValue) {
							grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1.0, GridUnitType.Star)});
						}
						grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(20.0)});
					}
				}
			}));


		public static IEnumerable GetTargetCollectionAuto(DependencyObject obj)
		{
			return (IEnumerable)obj.GetValue(TargetCollectionAutoProperty);
		}

		public static void SetTargetCollectionAuto(DependencyObject obj, IEnumerable value)
		{
			obj.SetValue(TargetCollectionAutoProperty, value);
		}

		// Using a DependencyProperty as the backing store for TargetCollectionAuto.  This enables animation, styling, binding, etc...
		public static readonly DependencyProperty TargetCollectionAutoProperty =
			DependencyProperty.RegisterAttached("TargetCollectionAuto", typeof(IEnumerable), typeof(GridFixer), new UIPropertyMetadata((s, e) =>
			{
				var grid = s as Grid;
				if (grid != null) {
					// コレクション変更通知が来たら、元締めを作り替える。
					if (e.NewValue is INotifyCollectionChanged) {
						((INotifyCollectionChanged)e.NewValue).CollectionChanged += (sender, e2) =>
						{
							var newItems = e2.NewItems;
							// Each added item appends one auto-sized column at the end; there is
							// no trailing column to keep last.
							if (newItems != null) {
								foreach (var item in newItems) {
										grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1.0, GridUnitType.Auto) });
								}
							}
						};
					}
					// コレクションを元締めに指定する。
					var newValue = e.NewValue as IEnumerable;
					if (newValue != null) {
						grid.ColumnDefinitions.Clear();
						foreach (var item in newValue) {
							grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1.0, GridUnitType.Auto) });
						}
					}
				}
			}));

    }
}

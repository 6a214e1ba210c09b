namespace ValnoRa.DiLand.OrderCreation.Controls
{
	using System;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;

	/// <summary>
	/// A list box whose items are dragged to another place in it, or into another DraggableListBox.
	/// </summary>
	public class DraggableListBox : ListBox
	{
		private object draggedItem;

		public DraggableListBox()
		{
			AllowDrop = true;
		}

		protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			base.OnPreviewMouseLeftButtonDown(e);
			var container = ContainerFromElement(this, (DependencyObject)e.OriginalSource) as ListBoxItem;
			draggedItem = container == null ? null : ItemContainerGenerator.ItemFromContainer(container);
		}

		protected override void OnPreviewMouseMove(MouseEventArgs e)
		{
			base.OnPreviewMouseMove(e);
			if (draggedItem != null && e.LeftButton == MouseButtonState.Pressed)
			{
				var data = Tuple.Create(this, draggedItem);
				draggedItem = null;
				DragDrop.DoDragDrop(this, new DataObject(typeof(Tuple<DraggableListBox, object>), data), DragDropEffects.Move);
			}
		}

		/// <summary>
		/// The item goes before the item it is dropped on, or at the end.
		/// </summary>
		protected override void OnDrop(DragEventArgs e)
		{
			base.OnDrop(e);
			var data = e.Data.GetData(typeof(Tuple<DraggableListBox, object>)) as Tuple<DraggableListBox, object>;
			if (data == null)
				return;
			var target = ContainerFromElement(this, (DependencyObject)e.OriginalSource) as ListBoxItem;
			object targetItem = target == null ? null : ItemContainerGenerator.ItemFromContainer(target);
			if (targetItem == data.Item2)
				return;
			data.Item1.Items.Remove(data.Item2);
			int index = targetItem == null ? -1 : Items.IndexOf(targetItem);
			Items.Insert(index < 0 ? Items.Count : index, data.Item2);
			SelectedItem = data.Item2;
		}
	}
}

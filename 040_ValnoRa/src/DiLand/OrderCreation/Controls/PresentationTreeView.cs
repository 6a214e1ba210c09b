/*
 * Shows a presentation hierarchy of ITreeViewElement objects as WPF tree nodes and keeps the
 * domain hierarchy in step with every edit. Each TreeViewItem carries its element as DataContext,
 * and the tree itself carries the root category, so GetPresentationItemFromNode maps any node,
 * including the tree, back to its element. LoadPresentationCategory must run first, because adding
 * items and reading the session both depend on that root DataContext. Adding, deleting,
 * reordering, cut/paste and drag/drop all change the visual Items and the element's children or
 * Position together, then raise PresentationChanged. Cut/paste and drag/drop both end in
 * MoveNodeTo.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.Domain;
using DevExpress.Xpo;

namespace ValnoRa.DiLand.OrderCreation.Controls
{
	public class PresentationTreeView : TreeView
	{
		static PresentationTreeView()
		{
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(PresentationTreeView), new FrameworkPropertyMetadata(typeof(PresentationTreeView)));
		}

		public PresentationTreeView()
		{
			AllowDrop = true;
		}

		public event EventHandler PresentationChanged;

		public void AddPresentationItem(ITreeViewElement item, ItemsControl candidateParentNode = null)
		{
			// The target node falls back from the given node to the selection and then to the tree
			// itself, so with nothing selected the item goes under the root category.
			var parentNode = this.FindNearestCategoryNode(candidateParentNode);
			var parent = GetPresentationItemFromNode(parentNode);
			parent.AddChild(item);
			// Position is the child count after the add, so a parent that already had two children
			// gives the new item Position 3.
			item.Position = parent.GetChildren().Count;
			parentNode.Items.Add(CreateTreeViewItem(item, true));
			if (parentNode is TreeViewItem)
			{
				((TreeViewItem)parentNode).IsExpanded = true;
			}

			this.OnPresentationChanged();
		}

		public void DeleteItem()
		{
			var selectedNode = this.SelectedItem as TreeViewItem;
			if (selectedNode != null)
			{
				// IsValidDrop returns false here when the cut node is the deleted node or sits
				// under it, so the cut reference is dropped along with that subtree.
				if (currientCuttedNode != null && !this.IsValidDrop(selectedNode, currientCuttedNode))
				{
					currientCuttedNode = null;
				}

				var paramNode = GetPresentationItemFromNode(selectedNode);
				paramNode.Delete();
				((ItemsControl)selectedNode.Parent).Items.Remove(selectedNode);
				this.OnPresentationChanged();
			}
		}

		public ITreeViewElement GetSelectedItem()
		{
			var selectedNode = this.SelectedItem as TreeViewItem;
			if (selectedNode != null)
			{
				return GetPresentationItemFromNode(selectedNode);
			}

			return null;
		}

		public void LoadPresentationCategory(ITreeViewElement category)
		{
			// The root category becomes the tree's DataContext so later adds and session lookups
			// can resolve the root.
			Items.Clear();
			this.DataContext = category;
			this.AddTreeViewItems(this, category);
			// Only a single top-level node is expanded; with several roots, all start collapsed.
			if (this.Items.Count == 1)
			{
				if (this.Items[0] is TreeViewItem)
				{
					((TreeViewItem)this.Items[0]).IsExpanded = true;
				}
			}
		}

		public void MoveDown()
		{
			this.MoveNode(false);
		}

		public void MoveUp()
		{
			this.MoveNode(true);
		}

		/// <summary>
		/// Holds the node pending a paste; it is dimmed to opacity 0.5 while held.
		/// </summary>
		private TreeViewItem currientCuttedNode;

		public void CutItem()
		{
			if (currientCuttedNode != null)
			{
				currientCuttedNode.Opacity = 1;
			}

			if (this.SelectedItem != null)
			{
				currientCuttedNode = this.SelectedItem as TreeViewItem;
				currientCuttedNode.Opacity = 0.5;
			}
			else
			{
				currientCuttedNode = null;
			}
		}

		public bool CanPasteItem
		{
			get { return currientCuttedNode != null; }
		}

		public void PasteItem()
		{
			if (currientCuttedNode != null)
			{
				// MoveNodeTo refuses a destination that is the cut node or lies inside it, but the
				// cut state is cleared either way.
				var parentNode = this.FindNearestCategoryNode(this.SelectedItem as ItemsControl);
				MoveNodeTo(currientCuttedNode, parentNode);
				currientCuttedNode.Opacity = 1;
				currientCuttedNode = null;
			}
		}

		public void AddFromCreatePresentationItemFunc(Func<Session, ITreeViewElement> createPresentationItemFunc)
		{
			var parentNode = this.FindNearestCategoryNode(this.SelectedItem as ItemsControl);
			if (parentNode != null && createPresentationItemFunc != null)
			{
				// New items are created in the same session as the loaded root category.
				var presSession = ((ITreeViewElement)this.DataContext).Session;
				var item = createPresentationItemFunc(presSession);
				this.AddPresentationItem(item, parentNode);
			}
		}

		protected override void OnDrop(DragEventArgs e)
		{
			base.OnDrop(e);
			var destinationNode = FindNearestCategoryNode(e.Source as ItemsControl);

			if (destinationNode != null)
			{
				// A "Link" payload is a factory that builds a new element in the root's session,
				// not an existing node to move.
				if (e.Data.GetDataPresent("Link"))
				{
					var createPresentationItemFunc = (Func<Session, ITreeViewElement>)e.Data.GetData("Link");
					var presSession = ((ITreeViewElement)this.DataContext).Session;
					var item = createPresentationItemFunc(presSession);
					this.AddPresentationItem(item, destinationNode);
					e.Handled = true;
					return;
				}

				if (e.Data.GetDataPresent(typeof(TreeViewItem)))
				{
					var draggedNode = (TreeViewItem)e.Data.GetData(typeof(TreeViewItem));
					// Dropping a node onto itself does nothing.
					if (e.Source != draggedNode)
					{
						this.MoveNodeTo(draggedNode, destinationNode);
					}
					e.Handled = true;
				}
			}
		}

		protected virtual void OnPresentationChanged()
		{
			DelegateUtils.Invoke(this.PresentationChanged, new object[] { this, EventArgs.Empty });
		}

		protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
		{
			base.OnPreviewMouseDown(e);

			// Clears the selection at the start of every press, so a press that lands on no item
			// leaves nothing selected and later adds fall back to the root.
			var selectedNode = this.SelectedItem as TreeViewItem;
			if (selectedNode != null)
			{
				selectedNode.IsSelected = false;
			}
		}

		private void AddTreeViewItems(ItemsControl parent, ITreeViewElement category)
		{
			// Children are added in Position order, which sets the visual order from the stored
			// order.
			foreach (var childItem in category.GetChildren().OrderBy(x => x.Position))
			{
				var treeViewItem = this.CreateTreeViewItem(childItem);
				treeViewItem.IsExpanded = false;
				parent.Items.Add(treeViewItem);
				if (childItem != null && childItem.SupportsChildren)
				{
					this.AddTreeViewItems(treeViewItem, childItem);
				}
			}
		}

		private TreeViewItem CreateTreeViewItem(ITreeViewElement item, bool isSelected = false)
		{
			TreeViewItem res = new TreeViewItem { DataContext = item, IsSelected = isSelected };
			res.SetBinding(TreeViewItem.HeaderProperty, "Header");
			res.PreviewMouseLeftButtonDown += WhenTreeViewItemPreviewMouseLeftButtonDown;
			res.MouseMove += WhenTreeViewItemMouseMove;
			return res;
		}

		/// <summary>
		/// Returns the node itself when its element can hold children; otherwise it returns the
		/// node's parent.
		/// </summary>
		private ItemsControl FindNearestCategoryNode(ItemsControl item = null)
		{
			item = item ?? this.SelectedItem as ItemsControl;
			if (item == null)
			{
				return this;
			}

			var itemAsPresentationObject = item.DataContext as ITreeViewElement;
			if (itemAsPresentationObject != null && itemAsPresentationObject.SupportsChildren)
			{
				return item;
			}

			return (ItemsControl)item.Parent; // movemos hacia arriba en el arbol
		}

		private ITreeViewElement GetPresentationItemFromNode(ItemsControl node)
		{
			return (ITreeViewElement)node.DataContext;
		}

		/// <summary>
		/// Walks up the parents from destination. It returns false if source is met on the way,
		/// meaning destination is source or one of its descendants, and true once it reaches the
		/// TreeView.
		/// </summary>
		private bool IsValidDrop(FrameworkElement source, FrameworkElement destination)
		{
			while (true)
			{
				if (source == destination)
				{
					return false;
				}
				if (destination is TreeView)
				{
					return true;
				}
				destination = destination.Parent as FrameworkElement;
			}
		}

		private void MoveNode(bool moveUp)
		{
			var selectedItem = this.SelectedItem as TreeViewItem;
			if (selectedItem != null)
			{
				var parent = (ItemsControl)selectedItem.Parent;
				// Moves by one slot only and does nothing at either end of the sibling list.
				var currIndex = parent.Items.IndexOf(selectedItem);
				if (moveUp)
				{
					if (currIndex > 0)
					{
						parent.Items.Remove(selectedItem);
						parent.Items.Insert(currIndex - 1, selectedItem);
					}
				}
				else
				{
					if (currIndex < parent.Items.Count - 1)
					{
						parent.Items.Remove(selectedItem);
						parent.Items.Insert(currIndex + 1, selectedItem);
					}
				}

				// Renumbers every sibling 0..n-1 in visual order. For example, moving C up in
				// A,B,C gives A,C,B with positions 0,1,2.
				int i = 0;
				foreach (var node in parent.Items.Cast<ItemsControl>())
				{
					var itemInNode = this.GetPresentationItemFromNode(node);
					itemInNode.Position = i++;
				}

				// The moved node is selected again after being removed and reinserted.
				selectedItem.IsSelected = true;
				this.OnPresentationChanged();
			}
		}

		private void MoveNodeTo(TreeViewItem draggedNode, ItemsControl destinationNode)
		{
			if (this.IsValidDrop(draggedNode, destinationNode))
			{
				var parent = (ItemsControl)draggedNode.Parent;
				parent.Items.Remove(draggedNode);
				destinationNode.Items.Add(draggedNode);
				if (destinationNode is TreeViewItem)
				{
					((TreeViewItem)destinationNode).IsExpanded = true;
				}
				draggedNode.IsSelected = true;
				var destPresentationItem = GetPresentationItemFromNode(destinationNode);
				var draggedPresentationItem = GetPresentationItemFromNode(draggedNode);
				draggedPresentationItem.Parent.RemoveChild(draggedPresentationItem);
				destPresentationItem.AddChild(draggedPresentationItem);
				// The max is taken after AddChild, so it includes the moved item's old Position.
				// With sibling positions 0 and 1 and an old Position of 5, the new value is 6.
				draggedPresentationItem.Position = destPresentationItem.GetChildren().Max(x => x.Position) + 1;
				this.OnPresentationChanged();
			}
		}

		#region MouseDragDrop

		/// <summary>
		/// Press point, relative to the window, used to detect when the mouse has moved far enough
		/// to count as a drag.
		/// </summary>
		private Point startPosition;
		private bool isStartPositionRegistered;

		private void WhenTreeViewItemMouseMove(object sender, MouseEventArgs e)
		{
			if (this.isStartPositionRegistered)
			{
				// Get the current mouse position
				Point mousePos = e.GetPosition(null);
				Vector diff = this.startPosition - mousePos;

				if (e.LeftButton == MouseButtonState.Pressed)
				{
					// The drag starts only after the mouse moves past the system drag distance, so
					// a plain click does not start one.
					if (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance ||
						Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)
					{
						// The TreeViewItem itself is the drag payload, which OnDrop reads back
						// using typeof(TreeViewItem).
						var draggedNode = (TreeViewItem)e.Source;

						// Initialize the drag & drop operation
						DragDrop.DoDragDrop(draggedNode, draggedNode, DragDropEffects.Move);
					}
				}
			}
		}

		private void WhenTreeViewItemPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			this.startPosition = e.GetPosition(null);
			this.isStartPositionRegistered = true;
		}

		#endregion
	}
}

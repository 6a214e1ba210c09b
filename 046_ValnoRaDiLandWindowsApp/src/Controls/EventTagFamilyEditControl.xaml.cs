/*
 * Defines routed commands for editing an event tag family, together with their execution handlers.
 * The two-argument constructor wires a UnitOfWorkViewManager to this control's unit of work and
 * keeps the family. AddTag creates an EventTag in that unit of work, commits it and then calls
 * UpdateData. The other handlers show a message box.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Xpo;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.WindowsApp.Components;

namespace ValnoRa.DiLand.WindowsApp.Controls
{
    /// <summary>
    /// Interaction logic for EventTagFamilyEditControl.xaml
    /// </summary>
    public partial class EventTagFamilyEditControl : UserControl
    {
        /// <summary>
        /// Routed commands are static, so every instance shares them. This control's type is
        /// registered as their owner.
        /// </summary>
        public static readonly ICommand AddCategoryCommand = new RoutedCommand("AddCategoryCommand", typeof(EventTagFamilyEditControl));

        public static readonly ICommand AddTagCommand = new RoutedCommand("AddTagCommand", typeof(EventTagFamilyEditControl));

        public static readonly ICommand DeleteTagFamilyChildCommand = new RoutedCommand("DeleteTagFamilyChildCommand", typeof(EventTagFamilyEditControl));

        public static readonly ICommand DeleteTagFamilyCommand = new RoutedCommand("DeleteTagFamilyCommand", typeof(EventTagFamilyEditControl));

        public static readonly ICommand EditTagFamilyChildCommand = new RoutedCommand("EditTagFamilyChildCommand", typeof(EventTagFamilyEditControl));

        public static readonly ICommand EditTagFamilyCommand = new RoutedCommand("EditTagFamilyCommand", typeof(EventTagFamilyEditControl));

        /// <summary>
        /// Family whose name prefixes the names of new tags. Only the two-argument constructor sets
        /// it.
        /// </summary>
        private readonly EventTagFamily tagFamily;

        /// <summary>
        /// Supplies the unit of work that AddTag creates and commits objects in. Only the
        /// two-argument constructor sets it.
        /// </summary>
        private readonly UnitOfWorkViewManager viewManager;

        public EventTagFamilyEditControl()
        {
            this.InitializeComponent();
        }

        public EventTagFamilyEditControl(UnitOfWork unitOfWork, EventTagFamily tagFamily)
            : this()
        {
            // The view manager is built around this control and the given unit of work, with
            // UpdateData passed in as a callback.
            this.viewManager = new UnitOfWorkViewManager(this, unitOfWork, this.UpdateData, true);
            this.tagFamily = tagFamily;
        }

        private void AddCategory(object sender, ExecutedRoutedEventArgs e)
        {
            MessageBox.Show("new category");
        }

        private void AddTag(object sender, ExecutedRoutedEventArgs e)
        {
            EventTag newTag = new EventTag(this.viewManager.UnitOfWork);
            // The name is the family name, an underscore and the current local time in the current
            // culture's default text format.
            newTag.Name = tagFamily.Name + "_" + DateTime.Now.ToString();
            // Committing immediately persists the new tag before UpdateData runs, so each AddTag
            // execution is its own separate commit.
            this.viewManager.UnitOfWork.CommitChanges();
            this.UpdateData();
        }

        private void DeleteTagFamily(object sender, ExecutedRoutedEventArgs e)
        {
            MessageBox.Show("delete tag family");
        }

        private void DeleteTagFamilyChild(object sender, ExecutedRoutedEventArgs e)
        {
            MessageBox.Show("delete");
        }

        private void EditTagFamily(object sender, ExecutedRoutedEventArgs e)
        {
            MessageBox.Show("edit tag family");
        }

        private void EditTagFamilyChild(object sender, ExecutedRoutedEventArgs e)
        {
            MessageBox.Show("edit");
        }

        private void UpdateData()
        {
        }
    }
}

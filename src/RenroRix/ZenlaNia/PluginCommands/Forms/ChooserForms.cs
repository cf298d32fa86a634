/*
 * WPF dialogs for choosing a level, a view, or a name and a level. ChooserForm makes the window a
 * vertical stack that sizes to its contents. A subclass adds its fields in its constructor with
 * AddField or AddChoices and calls AddButtons last, so the buttons end up below the fields. When
 * ShowDialog returns true, the caller reads the choice from the form's getter, which gives null if
 * nothing is selected.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Level = Autodesk.Revit.DB.Level;
using View = Autodesk.Revit.DB.View;

namespace RenroRix.ZenlaNia.PluginCommands.Forms
{
    /// <summary>
    /// A plain dialog: its fields one under the other, then OK and Cancel, which set DialogResult.
    /// </summary>
    public abstract class ChooserForm : Window
    {
        private readonly StackPanel fields = new StackPanel { Margin = new Thickness(10) };

        protected ChooserForm(string sTitle)
        {
            Title = sTitle;
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            Content = fields;
        }

        protected T AddField<T>(T oField) where T : FrameworkElement
        {
            // Overrides any margin and minimum width the caller gave, so all fields line up with
            // the same gap below them.
            oField.Margin = new Thickness(0, 0, 0, 8);
            oField.MinWidth = 240;
            fields.Children.Add(oField);
            return oField;
        }

        /// <summary>
        /// A list of the elements by name, the first one chosen.
        /// </summary>
        protected ComboBox AddChoices(IEnumerable<Autodesk.Revit.DB.Element> oElements)
        {
            // ToList enumerates the elements once. With no elements the list is empty, nothing can
            // be selected, and the getters return null.
            return AddField(new ComboBox { ItemsSource = oElements.ToList(), DisplayMemberPath = nameof(Autodesk.Revit.DB.Element.Name), SelectedIndex = 0 });
        }

        protected void AddButtons()
        {
            Button oOk = new Button { Content = "OK", IsDefault = true, Width = 80, Margin = new Thickness(0, 0, 8, 0) };
            // Setting DialogResult closes a window shown with ShowDialog and makes ShowDialog
            // return that value; IsDefault and IsCancel let Enter and Esc press these buttons.
            oOk.Click += (sender, e) => DialogResult = true;
            Button oCancel = new Button { Content = "Cancel", IsCancel = true, Width = 80 };
            oCancel.Click += (sender, e) => DialogResult = false;

            StackPanel oButtons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            oButtons.Children.Add(oOk);
            oButtons.Children.Add(oCancel);
            fields.Children.Add(oButtons);
        }
    }

    public class LevelChooserForm : ChooserForm
    {
        private readonly ComboBox levels;

        public LevelChooserForm(List<Level> oLevels) : base("Choose a level")
        {
            levels = AddChoices(oLevels);
            AddButtons();
        }

        public Level GetSelectedLevel()
        {
            return levels.SelectedItem as Level;
        }
    }

    public class NameAndLevelChooserForm : ChooserForm
    {
        /// <summary>
        /// Public, so the caller reads the typed name straight from its Text.
        /// </summary>
        public TextBox txtName;
        private readonly ComboBox levels;

        public NameAndLevelChooserForm(string sDefaultName, List<Level> oLevels) : base("Name and level")
        {
            txtName = AddField(new TextBox { Text = sDefaultName });
            levels = AddChoices(oLevels);
            AddButtons();
        }

        public Level GetSelectedLevel()
        {
            return levels.SelectedItem as Level;
        }
    }

    public class ViewChooserForm : ChooserForm
    {
        private readonly ComboBox views;

        /// <summary>
        /// Offers the open plans first, then the other plans.
        /// </summary>
        public ViewChooserForm(List<View> oOpenPlans, List<View> oAllPlans) : base("Choose a view")
        {
            // Except also removes duplicates, so no plan is listed twice: open {A} and all {A, B,
            // C} list A, B, C, with A chosen.
            views = AddChoices(oOpenPlans.Concat(oAllPlans.Except(oOpenPlans)));
            AddButtons();
        }

        public View GetSelectedView()
        {
            return views.SelectedItem as View;
        }
    }
}

/*
 * Extends the WinForms CollectionEditor to restyle and control the dialog it builds for editing a
 * settings list. CreateCollectionForm hooks the form's Load and FormClosing events. On load the
 * form's controls are indexed by Name, the list box, property grid and OK button are picked out,
 * the list buttons may be disabled, and the form is sized and placed at the bottom right of the
 * screen under the cursor. Items are tracked in _editedItems, and each add, remove or property
 * change re-runs the subclass's validation to enable or disable OK; OK forwards the list to the
 * owning PropertyForm.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace PathUrlSharePoint_Launcher
{
    public abstract class CollectionEditorEx : CollectionEditor
    {
        /// <summary>
        /// False unless set, which leaves the add, remove, up and down buttons disabled.
        /// </summary>
        protected bool _isEnableListItemControl { get; set; }
        protected CollectionForm _collectionForm { get; set; }
        protected ListBox _listBox { get; set; }
        protected Button _okButton { get; set; }
        protected PropertyGrid _propertyGrid { get; set; }

        /// <summary>
        /// Maps each named control in the dialog to the control itself; it is rebuilt on every
        /// load.
        /// </summary>
        protected Dictionary<string, Control> _formControlTable { get; set; } =
            new Dictionary<string, Control>();

        /// <summary>
        /// Working copy that validation and OnOk read; it is filled from getList on load and
        /// replaced by each SetItems call.
        /// </summary>
        protected List<object> _editedItems { get; set; } = new List<object>();

        public CollectionEditorEx(Type type) : base(type)
        {
        }

        protected override CollectionForm CreateCollectionForm()
        {
            // Kept so the later handlers can reach the form and its owner.
            _collectionForm = base.CreateCollectionForm();
            _collectionForm.Load += Form_Load;
            _collectionForm.FormClosing += Form_FormClosing;
            return _collectionForm;
        }

        private void ValidateEditValue()
        {
            _okButton.Enabled = _ValidateEditValue();
        }

        /// <summary>
        /// Records the items the editor is about to store, so that validation and OnOk see the same
        /// set.
        /// </summary>
        protected override object SetItems(object editValue, object[] value)
        {
            _editedItems.Clear();
            _editedItems.AddRange(value);
            // Return original object. because hook value is only for weired .Net collection editor form.
            return base.SetItems(editValue, value);
        }

        protected void Form_Load(object sender, EventArgs e)
        {
            OnLoad(sender, e);
        }

        /// <summary>
        /// Requires the form to have an Owner, since the font, opacity and icon are copied from it.
        /// The form stays hidden while it is resized and moved, and is shown only at the end.
        /// </summary>
        protected virtual void OnLoad(object sender, EventArgs e)
        {
            // Must run first, because _listBox, _okButton and _propertyGrid are assigned here and
            // are used below and in validation.
            InitFormControlTable();
            CustomizeFormControlBehavior();

            _collectionForm.Visible = false;
            _collectionForm.Text = getTitle().localized();
            // One point smaller than the owner's font, e.g. 9 becomes 8, for both the form and the
            // list box.
            _listBox.Font = _collectionForm.Font =
                new Font(_collectionForm.Owner.Font.FontFamily, _collectionForm.Owner.Font.Size - 1f);
            _collectionForm.Opacity = _collectionForm.Owner.Opacity;
            _collectionForm.Icon = _collectionForm.Owner.Icon;
            _collectionForm.ShowIcon = true;
            _collectionForm.HelpButton = false;

            _editedItems.Clear();
            foreach (var item in getList())
            {
                _editedItems.Add(item);
            }

            // A saved size of 0x0 counts as empty and leaves the dialog's own size.
            if (!getSize().IsEmpty)
            {
                _collectionForm.Size = getSize();
            }

            moveToRightBottom(_collectionForm);

            _collectionForm.Visible = true;
        }

        protected void Form_FormClosing(object sender, FormClosingEventArgs e)
        {
            OnClosing(sender, e);
        }

        /// <summary>
        /// getSize returns a ref into App.appSettings, so this assignment updates the stored size
        /// field directly. It runs on every close, by OK or Cancel, before the file is saved.
        /// </summary>
        protected virtual void OnClosing(object sender, FormClosingEventArgs e)
        {
            getSize() = _collectionForm.Size;

            App.appSettings.saveSettingToExePath();
        }

        private void InitFormControlTable()
        {
            _formControlTable.Clear();
            foreach (Control control in _collectionForm.Controls)
            {
                InitFormControlTableRecursive(control);
            }
        }

        /// <summary>
        /// Walks the whole control tree depth first; Dictionary.Add throws if two controls share
        /// the same non-empty Name.
        /// </summary>
        private void InitFormControlTableRecursive(Control control)
        {
            if (!string.IsNullOrEmpty(control.Name))
            {
                _formControlTable.Add(control.Name, control);
            }

            if (control.Name == "propertyBrowser")
            {
                ((PropertyGrid) control).ToolbarVisible = false;
            }

            foreach (Control child in control.Controls)
            {
                InitFormControlTableRecursive(child);
            }
        }

        /// <summary>
        /// Every indexed control gets TextChanged and Click handlers, and the list box, property
        /// grid and OK button are also kept in fields.
        /// </summary>
        protected virtual void CustomizeFormControlBehavior()
        {
            foreach (var kv in _formControlTable)
            {
                kv.Value.TextChanged += Control_TextChanged;
                kv.Value.Click += Control_Click;
                switch (kv.Value.Name)
                {
                    case "listbox":
                        _listBox = kv.Value as ListBox;
                        break;

                    case "propertyBrowser":
                        _propertyGrid = kv.Value as PropertyGrid;
                        _propertyGrid.PropertyValueChanged += _propertyGrid_PropertyValueChanged;
                        _propertyGrid.PropertyValueChanged += _propertyGrid_PropertyValueChanged;


                        break;

                    case "okButton":
                        _okButton = kv.Value as Button;
                        break;
                }
            }

            CustomizeListItemControl();
        }

        /// <summary>
        /// Returns early when list editing is allowed; otherwise the four list buttons are
        /// disabled, and an EnabledChanged handler is attached so OnControlEnableChanged can react
        /// to later changes.
        /// </summary>
        protected virtual void CustomizeListItemControl()
        {
            if (_isEnableListItemControl)
            {
                return;
            }

            foreach (var kv in _formControlTable)
            {
                switch (kv.Value.Name)
                {
                    case "addButton":
                    case "removeButton":
                    case "upButton":
                    case "downButton":
                        kv.Value.EnabledChanged += Control_EnabledChanged;
                        kv.Value.Enabled = false;
                        break;
                }
            }
        }

        private void Control_EnabledChanged(object sender, EventArgs e)
        {
            var control = sender as Control;
            if (control == null)
            {
                return;
            }

            OnControlEnableChanged(control, e);
        }

        /// <summary>
        /// The base version takes no action; an override can react when a list button is enabled or
        /// disabled.
        /// </summary>
        protected virtual void OnControlEnableChanged(Control control, EventArgs e)
        {
            switch (control.Name)
            {
                case "addButton":
                case "removeButton":
                case "upButton":
                case "downButton":
                    break;
            }
        }

        private void Control_TextChanged(object sender, EventArgs e)
        {
            var control = sender as Control;
            if (control == null)
            {
                return;
            }

            OnControlTextChanged(control, e);
        }

        /// <summary>
        /// Removes the item type's full name from the properties label, e.g. text containing
        /// "PathUrlSharePoint_Launcher.PathConv" loses that part, and the result is trimmed.
        /// </summary>
        protected virtual void OnControlTextChanged(Control control, EventArgs e)
        {
            if (control.Name == "propertiesLabel")
            {
                control.Text = control.Text.Replace(CollectionItemType.FullName, "").Trim();
            }
        }

        private void Control_Click(object sender, EventArgs e)
        {
            var control = sender as Control;
            if (control == null)
            {
                return;
            }

            OnControlClick(control, e);
        }

        /// <summary>
        /// Add and remove change the item set, so validation runs again; OK passes the edited items
        /// on through OnOk.
        /// </summary>
        protected virtual void OnControlClick(Control control, EventArgs e)
        {
            switch (control.Name)
            {
                case "addButton":
                case "removeButton":
                    ValidateEditValue();
                    break;
                case "okButton":
                    OnOk(control, e);
                    break;
                case "cancelButton":
                default:
                    break;
            }
        }

        protected virtual void OnOk(Control control, EventArgs e)
        {
            RaisePropertyChanged(_editedItems);
        }


        /// <summary>
        /// Does nothing unless the owner is a PropertyForm; otherwise it calls that form's change
        /// handler with the list and the settings property name, e.g. "listConverts".
        /// </summary>
        public void RaisePropertyChanged(List<object> list)
        {
            var ownerForm = _collectionForm.Owner as PropertyForm;
            ownerForm?.PropertyGrid_PropertyValueChanged(list,
                new PropertyChangedEventArgs(getListName()));
        }

        private void _propertyGrid_PropertyValueChanged(object s, PropertyValueChangedEventArgs e)
        {
            var pg = s as PropertyGrid;
            if (pg == null)
            {
                return;
            }

            OnPropertyGridValueChanged(pg, e);
        }

        /// <summary>
        /// Any property edit inside the dialog re-runs validation, which enables or disables OK.
        /// </summary>
        protected virtual void OnPropertyGridValueChanged(PropertyGrid grid, PropertyValueChangedEventArgs e)
        {
            ValidateEditValue();
        }

        /// <summary>
        /// Subclass hooks: the settings property name, the untranslated title, the current items, a
        /// ref to the stored size field, and the check that decides whether OK is enabled.
        /// </summary>
        protected abstract string getListName();
        protected abstract string getTitle();
        protected abstract List<object> getList();
        protected abstract ref Size getSize();
        protected abstract bool _ValidateEditValue();

        /// <summary>
        /// Inclusive on all four edges, so bounds (0,0) of size 1920x1080 contain (1920,1080); a
        /// point on the shared edge of two side-by-side screens matches both.
        /// </summary>
        private bool DetectCollisionRectangle(Point rectangle_point, Size rectangle_size, Point main_point)
        {
            if (rectangle_point.X <= main_point.X
                && rectangle_point.Y <= main_point.Y
                && rectangle_point.X + rectangle_size.Width >= main_point.X
                && rectangle_point.Y + rectangle_size.Height >= main_point.Y)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Places the form at the bottom right of a screen's working area. With several screens it
        /// uses the first one whose bounds contain the cursor, otherwise the primary screen.
        /// </summary>
        private void moveToRightBottom(Form win)
        {
            var pos = Cursor.Position;
            var current_screen = Screen.PrimaryScreen;
            if (Screen.AllScreens.Count() > 1)
            {
                foreach (var s in Screen.AllScreens)
                {
                    if (DetectCollisionRectangle(s.Bounds.Location, s.Bounds.Size, pos))
                    {
                        current_screen = s;
                        break;
                    }
                }

                win.Left = current_screen.WorkingArea.Right - win.Width;
                win.Top = current_screen.WorkingArea.Bottom - win.Height;
            }

            // The right and bottom edges are divided by DPI/96 before the form size is subtracted;
            // at 144 DPI a right edge of 2880 becomes 1920, so Left is 1920 minus the width. The
            // Graphics object is disposed when the method returns.
            using var g = Graphics.FromHwnd(win.Handle);
            win.Left = (int) (current_screen.WorkingArea.Right / (g.DpiX / 96.0)) - win.Width;
            win.Top = (int) (current_screen.WorkingArea.Bottom / (g.DpiY / 96.0)) - win.Height;
        }
    }
}

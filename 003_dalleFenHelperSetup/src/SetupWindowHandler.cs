/*
 * Builds and shows a modal Windows Forms dialog that behaves like a message box. It has a bold
 * title, an information label, an optional read-only URL box and one of four button layouts.
 * Before the dialog is built, InstallerWindow looks for a running msiexec process with a titled
 * main window and wraps its handle so that window can own the dialog. Each button's click handler
 * writes its DialogResult into a local captured by the lambda and closes the form held in the
 * static form field. ShowDialog then returns, and ShowInformationWindow returns that value after
 * disposing the form and the header font.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace dalleFen.Helper.Setup
{
    public static class SetupWindowHandler
    {
        /// <summary>
        /// Adapts a raw window handle to IWin32Window, the type ShowDialog accepts as an owner; it
        /// only stores the handle and hands it back through Handle.
        /// </summary>
        private class WindowWrapper : IWin32Window
        {
            private readonly IntPtr _hwnd;

            public WindowWrapper(IntPtr handle)
            {
                this._hwnd = handle;
            }

            public IntPtr Handle
            {
                get { return this._hwnd; }
            }
        }

        /// <summary>
        /// Holds the dialog being built or shown; each call replaces it, and the click handlers
        /// close whichever form this field refers to when they run.
        /// </summary>
        private static Form form;

        /// <summary>
        /// Returns the DialogResult of the button pressed. When url is not empty, the width
        /// argument is ignored and the form is url.Length * 10 pixels wide, so a 90-character URL
        /// gives 900 pixels. Height always comes from the argument, and height comes before width
        /// in the parameter list, with defaults 300 and 200.
        /// </summary>
        public static DialogResult ShowInformationWindow(string title, string infomation, string url = "", int height = 300, int width = 200, string productName = "", MessageBoxButtons buttonStyle = MessageBoxButtons.OK)
        {
            // new DialogResult() is DialogResult.None (0). It stays None if the window is closed
            // with the title-bar close box rather than a button, because no click handler runs
            // then.
            DialogResult result = new DialogResult();

            // Resolved before the form is built. With an empty productName, the first titled
            // msiexec window is used; otherwise only a window whose title equals productName is
            // used.
            IWin32Window owner = InstallerWindow(productName);

            // Create the form
            form = new Form
            {
                StartPosition = FormStartPosition.CenterScreen,
                Width = url != "" ? url.Length * 10 : width, // get width based on URL length
                Height = height,
                ShowIcon = false,
                Text = title,
                FormBorderStyle = FormBorderStyle.FixedSingle, // Prevent resizing
                MinimizeBox = false,  // Disable minimize
                MaximizeBox = false,
            };

            // Create a Label to display the formatted text
            Label header = new Label
            {
                Text = title,
                Dock = System.Windows.Forms.DockStyle.Top,
                Width = form.Width,
                Height = 50,
#pragma warning disable CA1416
                Padding = new System.Windows.Forms.Padding(5),
                Font = new System.Drawing.Font("Arial", 14, System.Drawing.FontStyle.Bold),
#pragma warning restore CA1416
            };

            // Create a Label to display additional information text
            Label label = new Label
            {
                Text = infomation,
                Dock = System.Windows.Forms.DockStyle.Top,
                Width = form.Width,
                Height = 100,
#pragma warning disable CA1416
                Padding = new System.Windows.Forms.Padding(5),
#pragma warning restore CA1416
            };

            // Controls docked to the same edge are laid out in reverse order of addition, so
            // adding header after label places the title above the information text.
            form.Controls.Add(label);
            form.Controls.Add(header);

            // The box is added only for a non-blank url, but the width rule tests url != "", so a
            // url of two spaces still sets the width to 20 and shows no box.
            if (!string.IsNullOrWhiteSpace(url))
            {
                // Create a TextBox to display the formatted text
                var text = new TextBox
                {
                    Text = url,
                    Name = "txtBox",
                    ReadOnly = true,
                    Dock = System.Windows.Forms.DockStyle.Bottom,
                    Height = 50,
#pragma warning disable CA1416
                    Margin = new Padding(255),
#pragma warning restore CA1416
                };
                // Added before the button area, so the buttons dock at the very bottom and the URL
                // box sits just above them.
                form.Controls.Add(text);
            }

            // Only OK, OKCancel, YesNo and RetryCancel get a layout; any other MessageBoxButtons
            // value reaches default and throws before the dialog is shown.
            switch (buttonStyle)
            {
                case MessageBoxButtons.OK:
                    {
                        // Create the Ok button
                        var button = new Button
                        {
                            Dock = System.Windows.Forms.DockStyle.Bottom,
                            Text = "OK",
                            Height = 45,
                        };
                        // Records the choice in the captured local and closes the form, which lets
                        // ShowDialog return so the method can hand back OK.
                        button.Click += (s, ev) =>
                        {
                            result = DialogResult.OK;
                            form.Close();
                        };

                        form.Controls.Add(button);
                        break;
                    }
                case MessageBoxButtons.OKCancel:
                    {
                        // A fixed one-row, two-column grid keeps both buttons side by side at the
                        // bottom. With GrowStyle FixedSize, adding a third control would throw
                        // instead of growing the table.
                        var Grid = new TableLayoutPanel
                        {
                            ColumnCount = 2,
                            RowCount = 1,
                            Dock = System.Windows.Forms.DockStyle.Bottom,
                            GrowStyle = System.Windows.Forms.TableLayoutPanelGrowStyle.FixedSize,
                            AutoSize = false
                        };

                        // Two 50 percent columns split the width evenly, so a 900-pixel form gives
                        // each button roughly 450 pixels.
                        Grid.ColumnStyles.Add(new ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
                        Grid.ColumnStyles.Add(new ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));

                        // Create the Ok button
                        var button = new Button
                        {
                            // To change the size of the button change the created 'TableLayoutPanel' size e.g. Height = xyz
                            Dock = System.Windows.Forms.DockStyle.Bottom,
                            Text = "OK",
                            Height = 45,
                        };
                        button.Click += (s, ev) =>
                        {
                            result = DialogResult.OK;
                            form.Close();
                        };

                        // Column 0, row 0 holds OK; the Cancel button created next goes into
                        // column 1 of the same row.
                        Grid.Controls.Add(button, 0, 0);

                        //Add a cancel button
                        button = new Button
                        {
                            Dock = System.Windows.Forms.DockStyle.Bottom,
                            Text = "Cancel",
                            Height = 45
                        };
                        button.Click += (s, ev) =>
                        {
                            result = DialogResult.Cancel;
                            form.Close();
                        };
                        Grid.Controls.Add(button, 1, 0);

                        form.Controls.Add(Grid);
                        break;
                    }
                case MessageBoxButtons.YesNo:
                    {
                        // Same two-column layout as OKCancel, with Yes in the left cell and No in
                        // the right cell.
                        var Grid = new TableLayoutPanel
                        {
                            // To change the size of the button change the created 'TableLayoutPanel' size e.g. Height = xyz
                            ColumnCount = 2,
                            RowCount = 1,
                            Dock = System.Windows.Forms.DockStyle.Bottom,
                            GrowStyle = System.Windows.Forms.TableLayoutPanelGrowStyle.FixedSize,
                            AutoSize = false
                        };

                        Grid.ColumnStyles.Add(new ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
                        Grid.ColumnStyles.Add(new ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));

                        // Create the Yes button
                        var button = new Button
                        {
                            Dock = System.Windows.Forms.DockStyle.Bottom,
                            Text = "Yes",
                            Height = 45,
                        };
                        // Yes and No set DialogResult.Yes and DialogResult.No, which the caller
                        // receives once the form closes.
                        button.Click += (s, ev) =>
                        {
                            result = DialogResult.Yes;
                            form.Close();
                        };

                        Grid.Controls.Add(button, 0, 0);

                        //Add a No button
                        button = new Button
                        {
                            Dock = System.Windows.Forms.DockStyle.Bottom,
                            Text = "No",
                            Height = 45,
                        };
                        button.Click += (s, ev) =>
                        {
                            result = DialogResult.No;
                            form.Close();
                        };
                        Grid.Controls.Add(button, 1, 0);

                        form.Controls.Add(Grid);
                        break;
                    }
                case MessageBoxButtons.RetryCancel:
                    {
                        // Unlike the other two-button grids, this one sets Height to 50 and zero
                        // margin and padding, so the 45-pixel buttons docked to its bottom leave
                        // only 5 pixels above them.
                        var Grid = new TableLayoutPanel
                        {
                            // To change the size of the button change the created 'TableLayoutPanel' size e.g. Height = xyz
                            ColumnCount = 2,
                            RowCount = 1,
                            Dock = System.Windows.Forms.DockStyle.Bottom,
                            GrowStyle = System.Windows.Forms.TableLayoutPanelGrowStyle.FixedSize,
                            AutoSize = false,
                            Height = 50,
                            Margin = new Padding(0),
                            Padding = new Padding(0)
                        };

                        Grid.ColumnStyles.Add(new ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
                        Grid.ColumnStyles.Add(new ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));

                        // Create the Retry button
                        var button = new Button
                        {
                            // To change the size of the button change the created 'TableLayoutPanel' size e.g. Height = xyz
                            Dock = System.Windows.Forms.DockStyle.Bottom,
                            Text = "Retry",
                            Height = 45,
                        };
                        button.Click += (s, ev) =>
                        {
                            result = DialogResult.Retry;
                            form.Close();
                        };

                        Grid.Controls.Add(button, 0, 0);

                        //Add a Cancel button
                        button = new Button
                        {
                            Dock = System.Windows.Forms.DockStyle.Bottom,
                            Text = "Cancel",
                            Height = 45
                        };
                        button.Click += (s, ev) =>
                        {
                            result = DialogResult.Cancel;
                            form.Close();
                        };
                        Grid.Controls.Add(button, 1, 0);

                        form.Controls.Add(Grid);
                        break;
                    }
                default:
                    // Reached for any layout not handled above, such as YesNoCancel; the message
                    // includes the value's name from ToString.
                    throw new NotImplementedException($"MessageBoxButtons combination not supported = {buttonStyle.ToString()}");
            }

            // Show the form
            System.Drawing.Font headerFont = header.Font;
            // The header font was created in this method and is captured first, so the finally
            // block can dispose it after the form even when ShowDialog throws.
            try
            {
                // ShowDialog blocks until a button handler or the close box closes the form;
                // passing owner ties the dialog to the installer window found earlier.
                if (owner != null)
                    form.ShowDialog(owner);
                else
                    form.ShowDialog();
            }
            finally
            {
                // Disposing the form also disposes the labels, URL box, grid and buttons it
                // contains; result survives because it is a value captured by the handlers.
                form.Dispose();
                headerFont.Dispose();
            }

            // One of OK, Cancel, Yes, No or Retry depending on the button pressed, or None when
            // the form was closed without one.
            return result;
        }

        /// <summary>
        /// Finds a running msiexec window to act as owner by taking the first process, in
        /// GetProcessesByName order, whose main window exists and has a non-empty title.
        /// </summary>
        private static IWin32Window InstallerWindow(string productName)
        {
            IntPtr msiexecHandle = IntPtr.Zero;
            // If no msiexec process is running, the loop does nothing and msiexecHandle stays
            // IntPtr.Zero.
            Process[] Procs = Process.GetProcessesByName("msiexec");

            // Look for the MSI install process window
            foreach (Process proc in Procs)
            {
                // Check for the .NET install window, because are no others msiexec processes until we run the .NET installer
                if ((proc.MainWindowHandle != IntPtr.Zero) && !string.IsNullOrEmpty(proc.MainWindowTitle))
                {
                    // Without a product name, any titled msiexec window is accepted, so with
                    // several installers running the pick depends on process enumeration order.
                    if (string.IsNullOrWhiteSpace(productName))
                    {
                        msiexecHandle = proc.MainWindowHandle;
                        break;
                    }
                    else
                    {
                        // Compares the whole title, ignoring case: a window titled "Setup" matches
                        // productName "SETUP", but "Setup Wizard" does not.
                        if (string.Equals(proc.MainWindowTitle, productName, StringComparison.OrdinalIgnoreCase))
                        {
                            msiexecHandle = proc.MainWindowHandle;
                            break;
                        }
                    }
                }
            }

            // A wrapper is returned in every case; when nothing matched, it carries IntPtr.Zero
            // instead of being null.
            return new WindowWrapper(msiexecHandle);
        }
    }
}

/*
 * Gives MessageBox-style calls that are carried out as script statements executed against a
 * DexProduct: warning, error or ask. Overloads taking a DexApplication check it for null and
 * forward to its MainProduct; shorter overloads default the buttons to OK and pick Exclamation for
 * OK or Question for any other button set. The full overload sends OK-only prompts to warning,
 * error or a one-button ask and returns OK, and maps the ask button index for other button sets to
 * a DialogResult. Text is passed through DexApplication.EscapeString before it is put into the
 * script, and the ask result comes back through an ArrayDataHandler.
 */
using System;
using System.Data;
using System.Windows.Forms;

using Jalvanix.DexToNET;
using Jalvanix.DexToNET.Handlers;

namespace Jalvanix.DexToNET
{
    /// <summary>
    /// Override of MessageBox
    /// </summary>
    public sealed class DexMessageBox
    {
        /// <summary>
        /// The private constructor prevents instances; every member is static.
        /// </summary>
        private DexMessageBox() { }

		/// <summary>
		/// Shows a warning.
		/// </summary>
		/// <param name="dexApp">The current application.</param>
		/// <param name="message">The text message.</param>
        /// <returns></returns>
        public static DialogResult Show(DexApplication dexApp, string message)
        {
            // Falls through to the OK overload, which picks Exclamation and so ends in a warning
            // statement.
            return DexMessageBox.Show(dexApp, message, MessageBoxButtons.OK);
        }

        public static DialogResult Show(DexProduct product, string message)
        {
            return DexMessageBox.Show(product, message, MessageBoxButtons.OK);
        }

		/// <summary>
		/// Shows a warning with buttons.
		/// </summary>
		/// <param name="dexApp">The current application.</param>
		/// <param name="message">The text message.</param>
		/// <param name="buttons">The combination of buttons to show.</param>
        /// <returns></returns>
		public static DialogResult Show(DexApplication dexApp, string message, MessageBoxButtons buttons)
		{
            // OK alone gets Exclamation, leading to a warning; any other button set gets Question,
            // which the full overload sends to ask.
            if (buttons == MessageBoxButtons.OK)
            {
                return DexMessageBox.Show(dexApp, message, buttons, MessageBoxIcon.Exclamation);
            }
            else
            {
                return DexMessageBox.Show(dexApp, message, buttons, MessageBoxIcon.Question);
            }
		}

        public static DialogResult Show(DexProduct product, string message, MessageBoxButtons buttons)
        {
            if (buttons == MessageBoxButtons.OK)
            {
                return DexMessageBox.Show(product, message, buttons, MessageBoxIcon.Exclamation);
            }
            else
            {
                return DexMessageBox.Show(product, message, buttons, MessageBoxIcon.Question);
            }
        }

		/// <summary>
		/// Shows a warning with buttons and an icon.
		/// </summary>
		/// <param name="dexApp">The current application.</param>
		/// <param name="message">The text message.</param>
		/// <param name="buttons">The combination of buttons to show.</param>
		/// <param name="icon">The icon to show.</param>
        /// <returns></returns>
        public static DialogResult Show(DexApplication dexApp, string message, MessageBoxButtons buttons, MessageBoxIcon icon)
		{
            if (dexApp == null)
            {
                throw new ArgumentNullException("dexApp");
            }

            // The null check above comes first because MainProduct is read here.
            return DexMessageBox.Show(dexApp.MainProduct, message, buttons, icon);
		} 

        public static DialogResult Show(DexProduct product, string message, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            if (product == null)
            {
                throw new ArgumentNullException("product");
            }

            // Since there is no meaningful DialogResult for a single button prompt,
            // we explictly return OK after showning the appropriate message.

            if (buttons == MessageBoxButtons.OK)
            {
                // Warning and Information share enum values with Exclamation and Asterisk, so they
                // also land in the warning case; Question gives a one-button ask, and any other
                // icon such as Error, Hand or Stop gives an error statement.
                switch (icon)
                {
                    case MessageBoxIcon.Exclamation:
                    case MessageBoxIcon.Asterisk:
                    case MessageBoxIcon.None:
                        DexMessageBox.ShowWarning(product, message);
                        break;

                    default:
                        if (icon == MessageBoxIcon.Question)
                        {
                            // The button index ask returns is discarded, since the method returns
                            // OK regardless.
                            DexMessageBox.ShowAsk(product, message, "OK", null, null);
                        }
                        else
                        {
                            DexMessageBox.ShowError(product, message);
                        }
                        break;
                }
                return DialogResult.OK;
            }

            // Based on buttons, render the correct question
            // and return the appropriate value.

            short result;
            // ask returns the index of the chosen button, 1 for the first; for YesNo any value
            // other than 1 counts as No.
            if (buttons == MessageBoxButtons.YesNo)
            {
                result = DexMessageBox.ShowAsk(product, message, "Yes", "No", null);
                if (result == 1)
                {
                    return DialogResult.Yes;
                }
                else
                {
                    return DialogResult.No;
                }
            }
            else if (buttons == MessageBoxButtons.YesNoCancel)
            {
                // 1 maps to Yes, 2 to No, and any other value, such as 3 for the third button, to
                // Cancel.
                result = DexMessageBox.ShowAsk(product, message, "Yes", "No", "Cancel");
                if (result == 1)
                {
                    return DialogResult.Yes;
                }
                else if (result == 2)
                {
                    return DialogResult.No;
                }
                else
                {
                    return DialogResult.Cancel;
                }
            }
            else if (buttons == MessageBoxButtons.RetryCancel)
            {
                result = DexMessageBox.ShowAsk(product, message, "Retry", "Cancel", null);
                if (result == 1)
                {
                    return DialogResult.Retry;
                }
                else
                {
                    return DialogResult.Cancel;
                }
            }
            else if (buttons == MessageBoxButtons.OKCancel)
            {
                // The first button is labelled "Ok", so index 1 maps to DialogResult.OK and
                // anything else to Cancel.
                result = DexMessageBox.ShowAsk(product, message, "Ok", "Cancel", null);
                if (result == 1)
                {
                    return DialogResult.OK;
                }
                else
                {
                    return DialogResult.Cancel;
                }
            }
            else if (buttons == MessageBoxButtons.AbortRetryIgnore)
            {
                // All three buttons are labelled, so 1 is Abort, 2 is Retry and any other value is
                // Ignore.
                result = DexMessageBox.ShowAsk(product, message, "Abort", "Retry", "Ignore");
                if (result == 1)
                {
                    return DialogResult.Abort;
                }
                else if (result == 2)
                {
                    return DialogResult.Retry;
                }
                else
                {
                    return DialogResult.Ignore;
                }
            }
            else
            {
                // Reached for any button set not matched above; the icon plays no part in which
                // branch runs here.
                throw new ArgumentException("The combination of MessageBoxButtons and MessageBoxIcon values specified are invalid.");
            }
        }

		/// <summary>
		/// Shows a warning with three buttons.
		/// </summary>
		/// <param name="dexApp">The current application.</param>
		/// <param name="message">The text message.</param>
		/// <param name="button1">The label for the first button.</param>
		/// <param name="button2">The label for the second button.</param>
		/// <param name="button3">The label for the third button.</param>
        /// <returns></returns>
        public static AskDialogResult Show(DexApplication dexApp, string message, string button1, string button2, string button3)
        {
            if (dexApp == null)
            {
                throw new ArgumentNullException("dexApp");
            }

            return DexMessageBox.Show(dexApp.MainProduct, message, button1, button2, button3);
        }

        /// <summary>
        /// The raw ask index is cast to AskDialogResult without any range check.
        /// </summary>
        public static AskDialogResult Show(DexProduct product, string message, string button1, string button2, string button3)
        {
            if (product == null)
            {
                throw new ArgumentNullException("product");
            }

            return (AskDialogResult)DexMessageBox.ShowAsk(product, message, button1, button2, button3);            
        }

        /// <summary>
        /// A null message becomes an empty string, and the escaped text is put after the warning
        /// keyword; the script is disposed once it has executed.
        /// </summary>
        private static void ShowWarning(DexProduct product, string message)
        {
            if (message == null)
            {
                message = string.Empty;
            }

            DexApplication dexApp = product.Application;
            using (DexScript script = dexApp.CreateScript())
            {
                script.Append("warning " + DexApplication.EscapeString(message) + ";");
                script.Execute(product);
            }
        }

        private static void ShowError(DexProduct product, string message)
        {
            if (message == null)
            {
                message = string.Empty;
            }

            DexApplication dexApp = product.Application;
            using (DexScript script = dexApp.CreateScript())
            {
                // Built like ShowWarning but with the error keyword.
                script.Append("error " + DexApplication.EscapeString(message) + ";");
                script.Execute(product);
            }
        }

        /// <summary>
        /// Null prompt and labels become empty strings so the ask call always gets four string
        /// arguments. Example: a YesNo call builds ask(prompt, "Yes", "No", "") and, if the second
        /// button is chosen, returns 2, which the caller maps to No.
        /// </summary>
        private static short ShowAsk(DexProduct product, string prompt, string button1, string button2, string button3)
        {
            DexApplication dexApp = product.Application;

            if (prompt == null)
            {
                prompt = string.Empty;
            }

            if (button1 == null)
            {
                button1 = string.Empty;
            }

            if (button2 == null)
            {
                button2 = string.Empty;
            }

            if (button3 == null)
            {
                button3 = string.Empty;
            }

            // The handler holds one value, the integer produced by the return statement added
            // below.
            ArrayDataHandler dataHandler = new ArrayDataHandler(1);
            using (DexScript script = dexApp.CreateScript(dataHandler))
            {
                script.AddIntegerReturnStatement("ask(" + DexApplication.EscapeString(prompt) + ", " +
                                                        DexApplication.EscapeString(button1) + ", " +
                                                        DexApplication.EscapeString(button2) + ", " +
                                                        DexApplication.EscapeString(button3) + ")");
                script.Execute(product);
            }

            // The value is read after the using block ends, so it still holds the result once the
            // script has been disposed.
            return dataHandler.GetInt16(0);
        }
    }
}

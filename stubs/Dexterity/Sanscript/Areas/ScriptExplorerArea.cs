// Stand-in for the Dexterity runtime (not a rebuilt Dexterity): the runtime's own Script Explorer
// form (product 1 of Dex.dic) as far as the library drives it: system 5737 picks the dictionary
// it shows, and the change scripts of its lists fill the next list (forms, their windows, their
// fields).
using System;
using System.Collections;

namespace Dexterity.Sanscript
{
	public sealed class ScriptExplorerArea : ISanscriptArea
	{
		public const int SelectDictionary = 5737;
		private const string Name = "Script Explorer";

		public void Register()	{
			SanscriptLibrary.RegisterSystemCall(SelectDictionary, 1, 1, new SanscriptProcedure(Select));
			DexterityHost.RegisterChangeScript(1, Name, Name, "Form Series DDL", new ChangeScript(SeriesChanged));
			DexterityHost.RegisterChangeScript(1, Name, Name, "(L) FormNames", new ChangeScript(FormChanged));
			DexterityHost.RegisterChangeScript(1, Name, Name, "(L) WindowNames", new ChangeScript(WindowChanged));
		}

		/// <summary>
		/// system 5737, product.
		/// </summary>
		private static void Select(ScriptRun run, Expr[] args)	{
			run.Host.ScriptExplorerProduct = run.GetProduct(args[0]);
		}

		/// <summary>
		/// The text of the item a list field has selected; "" for none.
		/// </summary>
		private static string Selected(ScriptRun run, DicWindowField field)	{
			FieldCell cell = run.Host.Fields.GetWindowField(field);
			int index = Values.ToInt(cell.Value);
			return index < 1 || index > cell.Items.Count ? "" : ((ListItem)cell.Items[index - 1]).Text;
		}

		private static FieldCell List(ScriptRun run, DicWindowField field, string name)	{
			FieldCell list = run.Host.Fields.GetWindowField(field.Window.GetField(name));
			list.Items.Clear();
			return list;
		}

		/// <summary>
		/// "All" lists every form of the dictionary shown.
		/// </summary>
		private static void SeriesChanged(ScriptRun run, DicWindowField field)	{
			FieldCell forms = List(run, field, "(L) FormNames");
			if (Selected(run, field) == "All") {
				foreach (DicForm form in run.Host.ScriptExplorerProduct.GetResources(DicDictionary.Form)) {
					forms.Items.Add(new ListItem(form.Name, form.Id));
				}
			}
		}

		/// <summary>
		/// The selected form's windows, scrolling ones included, in definition order.
		/// </summary>
		private static void FormChanged(ScriptRun run, DicWindowField field)	{
			FieldCell windows = List(run, field, "(L) WindowNames");
			DicForm form = run.Host.ScriptExplorerProduct.GetForm(Selected(run, field));
			if (form != null) {
				foreach (DicWindow window in form.Windows) {
					windows.Items.Add(new ListItem(window.Name, windows.Items.Count + 1));
				}
			}
		}

		/// <summary>
		/// The selected window's fields, one item per array element (Name[i]); the item data is the
		/// dictionary field's id, or 0 for a field local to the window.
		/// </summary>
		private static void WindowChanged(ScriptRun run, DicWindowField field)	{
			FieldCell fields = List(run, field, "(L) FieldNames");
			DicForm form = run.Host.ScriptExplorerProduct.GetForm(Selected(run, field.Window.GetField("(L) FormNames")));
			DicWindow window = form == null ? null : form.GetWindow(Selected(run, field));
			if (window == null) {
				return;
			}
			foreach (DicWindowField windowField in window.Fields) {
				int id = windowField.Field == null ? 0 : windowField.Field.Id;
				for (int i = 1; i <= windowField.ArraySize; i++) {
					fields.Items.Add(new ListItem(windowField.Name + "[" + i + "]", id));
				}
				if (windowField.ArraySize == 0) {
					fields.Items.Add(new ListItem(windowField.Name, id));
				}
			}
		}
	}
}

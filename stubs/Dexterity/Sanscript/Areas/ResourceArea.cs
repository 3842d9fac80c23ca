// Stand-in for the Dexterity runtime (not a rebuilt Dexterity): the function library's Resource_*,
// Launch_* and Table_* calls over the Dex.dic dictionary.
using System;
using System.Collections;

namespace Dexterity.Sanscript
{
	public sealed class ResourceArea : ISanscriptArea
	{
		public const string NotFound = "[Not Found]";

		public void Register()	{
			SanscriptLibrary.RegisterFunction("Resource_GetResourceName", 3, 3, new SanscriptFunction(GetResourceName));
			SanscriptLibrary.RegisterFunction("Resource_GetID", 3, 3, new SanscriptFunction(GetID));
			SanscriptLibrary.RegisterFunction("Launch_GetFileName", 0, 0, new SanscriptFunction(GetFileName));
			SanscriptLibrary.RegisterFunction("Launch_CountProds", 0, 0, new SanscriptFunction(CountProds));
			SanscriptLibrary.RegisterFunction("Launch_GetProdID", 1, 1, new SanscriptFunction(GetProdID));
			SanscriptLibrary.RegisterFunction("Launch_GetProdName", 1, 1, new SanscriptFunction(GetProdName));
			SanscriptLibrary.RegisterFunction("Table_GetSeries", 2, 2, new SanscriptFunction(GetSeries));
			SanscriptLibrary.RegisterFunction("Table_GetDisplayName", 2, 2, new SanscriptFunction(GetDisplayName));
			SanscriptLibrary.RegisterFunction("Table_GetFieldList", 3, 3, new SanscriptFunction(GetFieldList));
		}

		/// <summary>
		/// Resource_GetResourceName(product, type, id): the name, or "[Not Found]".
		/// </summary>
		private static object GetResourceName(ScriptRun run, Expr[] args)	{
			DicResource resource = run.GetProduct(args[0]).GetResource(run.EvalInt(args[1]), run.EvalInt(args[2]));
			return resource == null ? NotFound : resource.Name;
		}

		/// <summary>
		/// Resource_GetID(product, type, name): the id, or -1 for no such resource.
		/// </summary>
		private static object GetID(ScriptRun run, Expr[] args)	{
			DicResource resource = run.GetProduct(args[0]).GetResource(run.EvalInt(args[1]), run.EvalString(args[2]));
			return resource == null ? -1 : (int)resource.Id;
		}

		/// <summary>
		/// Launch_GetFileName(): the launch file the runtime started with.
		/// </summary>
		private static object GetFileName(ScriptRun run, Expr[] args)	{
			return run.Host.LaunchFile;
		}

		private static object CountProds(ScriptRun run, Expr[] args)	{
			return run.Host.Dictionary.Products.Count;
		}

		/// <summary>
		/// Launch_GetProdID(i): the id of the i-th product (from 1) in launch order.
		/// </summary>
		private static object GetProdID(ScriptRun run, Expr[] args)	{
			IList products = run.Host.Dictionary.Products;
			int index = run.EvalInt(args[0]);
			if (index < 1 || index > products.Count) {
				throw new SanscriptError("There is no product " + index + " in the launch set.");
			}
			return (int)((DicProduct)products[index - 1]).Id;
		}

		/// <summary>
		/// Launch_GetProdName(id): "" for a product not in the launch set.
		/// </summary>
		private static object GetProdName(ScriptRun run, Expr[] args)	{
			DicProduct product = run.Host.Dictionary.GetProduct(run.EvalInt(args[0]));
			return product == null ? "" : product.Name;
		}

		private static object GetSeries(ScriptRun run, Expr[] args)	{
			DicTable table = run.GetProduct(args[0]).GetTable(run.EvalString(args[1]));
			return table == null ? 0 : table.Series;
		}

		private static object GetDisplayName(ScriptRun run, Expr[] args)	{
			DicTable table = run.GetProduct(args[0]).GetTable(run.EvalString(args[1]));
			return table == null ? "" : table.DisplayName;
		}

		/// <summary>
		/// Table_GetFieldList(product, table, list): replaces the list's items with the table's
		/// field names in table order; false for no such table.
		/// </summary>
		private static object GetFieldList(ScriptRun run, Expr[] args)	{
			DicTable table = run.GetProduct(args[0]).GetTable(run.EvalString(args[1]));
			FillList(run.GetField(args[2]), table == null ? new ArrayList() : table.FieldNames, false);
			return table != null;
		}

		/// <summary>
		/// Replaces a list field's items with texts; numbered gives them the "n - text" shape the
		/// runtime lists static values in.
		/// </summary>
		public static void FillList(FieldCell list, IList texts, bool numbered)	{
			list.Items.Clear();
			for (int i = 0; i < texts.Count; i++) {
				list.Items.Add(new ListItem(numbered ? (i + 1) + " - " + texts[i] : (string)texts[i], i + 1));
			}
		}
	}
}

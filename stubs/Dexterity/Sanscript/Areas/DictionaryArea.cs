// Stand-in for the Dexterity runtime (not a rebuilt Dexterity): the system calls that read the
// dictionary's definitions (SYS_OLFD_*, and 5194 for a table's physical details). Numbers and
// names the library passes; an unknown id gives empty outputs rather than an error, so that the
// library's own "not found" checks see it.
using System;
using System.Collections;

namespace Dexterity.Sanscript
{
	public sealed class DictionaryArea : ISanscriptArea
	{
		public const int SetDict = 5401;
		public const int FieldMiscInfo = 5402;
		public const int FieldById = 5403;
		public const int ControlType = 5404;
		public const int FieldStorageInfo = 5405;
		public const int ListKeyFields = 5406;
		public const int ReadFileDef = 5407;
		public const int ReleaseFile = 5408;
		public const int TableInfo = 5194;

		public void Register()	{
			SanscriptLibrary.RegisterConstant("SYS_OLFD_SET_DICT", SetDict);
			SanscriptLibrary.RegisterConstant("SYS_OLFD_FIELD_MISCINFO", FieldMiscInfo);
			SanscriptLibrary.RegisterConstant("SYS_OLFD_FIELD_BYID", FieldById);
			SanscriptLibrary.RegisterConstant("SYS_OLFD_CONTROL_TYPE", ControlType);
			SanscriptLibrary.RegisterConstant("SYS_OLFD_FIELD_STORAGE_INFO", FieldStorageInfo);
			SanscriptLibrary.RegisterConstant("SYS_OLFD_LIST_KEYFIELDS", ListKeyFields);
			SanscriptLibrary.RegisterConstant("SYS_OLFD_READ_FILEDEF", ReadFileDef);
			SanscriptLibrary.RegisterConstant("SYS_OLFD_RELEASE_FILE", ReleaseFile);

			SanscriptLibrary.RegisterSystemCall(SetDict, 1, 1, new SanscriptProcedure(SetDictionary));
			SanscriptLibrary.RegisterSystemCall(FieldMiscInfo, 3, 3, new SanscriptProcedure(GetFieldMiscInfo));
			SanscriptLibrary.RegisterSystemCall(FieldById, 3, 3, new SanscriptProcedure(GetFieldById));
			SanscriptLibrary.RegisterSystemCall(ControlType, 3, 3, new SanscriptProcedure(GetControlType));
			SanscriptLibrary.RegisterSystemCall(FieldStorageInfo, 5, 5, new SanscriptProcedure(GetStorageInfo));
			SanscriptLibrary.RegisterSystemCall(ListKeyFields, 3, 3, new SanscriptProcedure(GetKeyFields));
			SanscriptLibrary.RegisterSystemCall(ReadFileDef, 4, 4, new SanscriptProcedure(ReadFileDefinition));
			SanscriptLibrary.RegisterSystemCall(ReleaseFile, 0, 0, new SanscriptProcedure(ReleaseFileDefinition));
			SanscriptLibrary.RegisterSystemCall(TableInfo, 4, 4, new SanscriptProcedure(GetTableInfo));
		}

		/// <summary>
		/// SYS_OLFD_SET_DICT, product: the dictionary the other SYS_OLFD_* calls read.
		/// </summary>
		private static void SetDictionary(ScriptRun run, Expr[] args)	{
			run.OlfdProduct = run.GetProduct(args[0]);
		}

		/// <summary>
		/// SYS_OLFD_FIELD_MISCINFO, field id, out array size, out data type id.
		/// </summary>
		private static void GetFieldMiscInfo(ScriptRun run, Expr[] args)	{
			DicField field = (DicField)run.OlfdProduct.GetResource(DicDictionary.Field, run.EvalInt(args[0]));
			run.Assign(args[1], field == null ? 0 : field.ArraySize);
			run.Assign(args[2], field == null ? 0 : (int)field.DataType.Id);
		}

		/// <summary>
		/// SYS_OLFD_FIELD_BYID, field id, out technical name, out physical name.
		/// </summary>
		private static void GetFieldById(ScriptRun run, Expr[] args)	{
			DicField field = (DicField)run.OlfdProduct.GetResource(DicDictionary.Field, run.EvalInt(args[0]));
			run.Assign(args[1], field == null ? "" : field.Name);
			run.Assign(args[2], field == null ? "" : field.PhysicalName);
		}

		/// <summary>
		/// SYS_OLFD_CONTROL_TYPE, data type id, out control type + 1, list: a list field as the
		/// last argument gets the static values, numbered "n - value".
		/// </summary>
		private static void GetControlType(ScriptRun run, Expr[] args)	{
			DicDataType dataType = (DicDataType)run.OlfdProduct.GetResource(DicDictionary.DataType, run.EvalInt(args[0]));
			run.Assign(args[1], dataType == null ? 0 : dataType.ControlType + 1);
			if (args[2] is FieldExpr) {
				ResourceArea.FillList(run.GetField(args[2]), dataType == null ? new ArrayList() : dataType.StaticValues, true);
			}
		}

		/// <summary>
		/// SYS_OLFD_FIELD_STORAGE_INFO, data type id, out control type name, out storage size, out
		/// keyable length, out decimal places.
		/// </summary>
		private static void GetStorageInfo(ScriptRun run, Expr[] args)	{
			DicDataType dataType = (DicDataType)run.OlfdProduct.GetResource(DicDictionary.DataType, run.EvalInt(args[0]));
			run.Assign(args[1], dataType == null ? "" : dataType.ControlTypeName);
			run.Assign(args[2], dataType == null ? 0 : dataType.StorageSize);
			run.Assign(args[3], dataType == null ? 0 : dataType.KeyableLength);
			run.Assign(args[4], dataType == null ? 0 : dataType.DecimalPlaces);
		}

		/// <summary>
		/// SYS_OLFD_LIST_KEYFIELDS, table name, key number, list: the key's segment field names.
		/// </summary>
		private static void GetKeyFields(ScriptRun run, Expr[] args)	{
			DicTable table = run.OlfdProduct.GetTable(run.EvalString(args[0]));
			IList segments = table == null ? null : table.GetKeySegments(run.EvalInt(args[1]));
			ResourceArea.FillList(run.GetField(args[2]), segments == null ? new ArrayList() : segments, false);
		}

		/// <summary>
		/// SYS_OLFD_READ_FILEDEF, table id, out key count, out record size, list: the key names in
		/// key-number order.
		/// </summary>
		private static void ReadFileDefinition(ScriptRun run, Expr[] args)	{
			DicTable table = (DicTable)run.OlfdProduct.GetResource(DicDictionary.Table, run.EvalInt(args[0]));
			IList keys = table == null ? new ArrayList() : table.KeyNames;
			run.Assign(args[1], keys.Count);
			run.Assign(args[2], table == null ? 0 : table.RecordSize);
			ResourceArea.FillList(run.GetField(args[3]), keys, false);
		}

		private static void ReleaseFileDefinition(ScriptRun run, Expr[] args)	{
		}

		/// <summary>
		/// system 5194, table id, out physical name, out temporary, out database type: in the
		/// script's own product.
		/// </summary>
		private static void GetTableInfo(ScriptRun run, Expr[] args)	{
			DicTable table = (DicTable)run.Product.GetResource(DicDictionary.Table, run.EvalInt(args[0]));
			run.Assign(args[1], table == null ? "" : table.PhysicalName);
			run.Assign(args[2], table != null && table.IsTemp);
			run.Assign(args[3], table == null ? 0 : table.DbType);
		}
	}
}

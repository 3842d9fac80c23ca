/*
 * Export file formats; each Append variant is its base code plus 1000, so TextFile 5 gives
 * TextFileAppend 1005.
 */
namespace Jalvanix.DexToNET
{
	public enum DexReportExportType : int
	{
		None = 0,
		TextFile = 5,
		TextFileAppend = 1005,
		TabFile = 6,
		TabFileAppend = 1006,
		CommaFile = 7,
		CommaFileAppend = 1007,
		HTMLFile = 12,
		HTMLFileAppend = 1012,
		PDFFile = 14,
		PDFFileAppend = 1014
	}
}

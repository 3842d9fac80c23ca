/*
 * Table operation result codes as integers. Success is zero and is named both None and Okay, so
 * either name matches a zero result. Codes run from 1 to 39 with no member for 31, so that number
 * casts to an unnamed value whose ToString returns just its digits.
 */
namespace Jalvanix.DexToNET
{
	public enum DexTableError : int
	{
		None = 0,
		Okay = 0,
		LowOnMemory = 1,
		DatabaseManagerNotInitialized = 2,
		DatabaseManagerNotSupported = 3,
		TooManyTablesOpened = 4,
		RecordLengthTooLong = 5,
		TooManyKeysForDatabaseType = 6,
		TooManySegments = 7,
		TableNotRegistered = 8,
		TableNotFound = 9,
		Locked = 10,
		TableNameError = 11,
		TableNotOpen = 12,
		TableNotOpenedExclusive = 13,
		InvalidCommandSentToDatabaseManager = 14,
		KeyNumberDoesNotExist = 15,
		Eof = 16,
		Duplicate = 17,
		Missing = 18,
		SetIsAlreadyActive = 19,
		TransactionInProgress = 20,
		NotAVariableLengthTable = 21,
		NoTableDefinitionCouldBeFound = 22,
		AttemptedToLockTwoRecords = 23,
		NoLockOnUpdate = 24,
		TableDoesNotMatchDefinition = 25,
		TheDiskIsFull = 26,
		UnknownError = 27,
		NonModifiableKeyChanged = 28,
		NotVariableLengthField = 29,
		RecordChanged = 30,
		PathNotFound = 32,
		BufferError = 33,
		ErrorInCreatingPSQTtable = 34,
		InvalidKeyDefinition = 35,
		MaximumNumberOfSQLConnectionsReached = 36,
		ErrorAccessingSQLData = 37,
		ErrorConvertingSQLData = 38,
		ErrorGeneratingSQLData = 39
	}
}

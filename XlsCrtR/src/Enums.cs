// The enums that XlsCrt and ExcelCreator.XlsCreator share; declared here, in namespace ExcelCreator, for the engine and the component alike.
namespace ExcelCreator
{
    /// <summary>
    /// Error numbers. The engine returns an error as the negative of its number (-3 = errNotOpen, -32 = errLocate),
    /// so this enum is the one table from engine codes to errors.
    /// </summary>
    public enum xlErrorNo
    {
        errNoError = 0,
        errDontOpen = 1,
        errFileHandle = 2,
        /// <summary>
        /// The XL_ wrappers in Module1 return -3, this error, whenever ezfcb is 0, that is, when no
        /// book is current.
        /// </summary>
        errNotOpen = 3,
        errSheetNo = 4,
        errWrite = 5,
        errAction = 6,
        errDataCat = 7,
        errErrorValue = 8,
        errComboFile = 9,
        errClear = 10,
        errCopy = 11,
        errPaste = 12,
        errInsert = 13,
        errDelete = 14,
        errLength = 15,
        errFileType = 16,
        errAttr = 17,
        errParam = 18,
        errNoData = 19,
        errEndOfData = 20,
        errVarPoint = 21,
        errBreakCount = 22,
        errMemory1 = 23,
        errMemory2 = 24,
        errOther = 25,
        errFunction = 26,
        errDupOpen = 27,
        errNotSheet = 28,
        errAppError = 29,
        errSaveAbort = 30,
        errNotVariable = 31,
        /// <summary>
        /// XP_BoxLine97 returns -32, this error, for a column outside 0–255 or a row outside
        /// 0–65,535, before it draws anything.
        /// </summary>
        errLocate = 32,
        errVersion = 33,
        errSaveStream = 34,
        errSaveDelete = 35,
        errCreate = 36,
        errTempCreate = 37,
        errTempOpen = 38,
        errStream = 39,
        errProtect = 40,
        errDoubleOpen = 41,
        errMutex = 42,
        errMaxFileName = 43,
        errInvalidFileName = 44,
        errEmbedFile = 45,
    }

    /// <summary>
    /// Book version: the engine's nVersion. 97 = Excel 97-2003 (.xls, 256 x 65,536), 2007 = Excel 2007 and later (.xlsx, 16,384 x 1,048,576).
    /// </summary>
    public enum xlVersion
    {
        /// <summary>
        /// XP_CreateVW and XM_CreateV treat every nVersion of 97 or more alike. A SheetMax below 1
        /// then means 3 sheets; below 97 it means 16.
        /// </summary>
        ver97 = 97,
        ver2007 = 2007,
    }

    /// <summary>
    /// What MaxData and MaxArea return: the last used column and row (ptMaxPoint), the last column only (ptMaxX) or the last row only (ptMaxY).
    /// </summary>
    public enum xlPoint
    {
        ptMaxPoint = 0,
        ptMaxX = 1,
        ptMaxY = 2,
    }

    /// <summary>
    /// How a value is written at a variable: it replaces the cell (varReplace), or only the variable's text inside the cell's text (varInsert).
    /// </summary>
    public enum xlVarInsertMode
    {
        varReplace = 0,
        varInsert = 1,
    }
}

/*
 * Turns repository data and report results into .xlsx files returned as ExternalFile objects. Each
 * public method waits on a repository task for its data. It then shapes the data into a list of
 * System.Data DataTables, one per worksheet tab, and hands them to ExportToExcel. ExportToExcel
 * builds an Open XML workbook in memory: PopulateWorkbook writes a styled header row and one
 * inline-string row per DataRow, AutoSizeColumns and GetMaxCharacterWidth set the column widths,
 * and AddStyleSheet writes the fonts, fills, borders and cell formats. The style enums and the
 * append order in AddStyleSheet must stay in step, because cells refer to styles only by position.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using GALBERIX.ISQM.Core.Extensions;
using GALBERIX.ISQM.Core.Resources;
using GALBERIX.ISQM.Data;
using GALBERIX.ISQM.Data.DTOModels;
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Domain.Export;
using GALBERIX.ISQM.Domain.File;
using GALBERIX.ISQM.Domain.Report;
using Microsoft.Extensions.Localization;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using DTODataTable = System.Data.DataTable;
using OOXMLColumn = DocumentFormat.OpenXml.Spreadsheet.Column;
using OOXMLColumns = DocumentFormat.OpenXml.Spreadsheet.Columns;

namespace GALBERIX.ISQM.Logic
{
    /// <summary>
    /// Keeps no per-call state beyond the readonly dependencies from the constructor; each export
    /// builds its own tables, workbook and stream, though LocalizeProcessType changes the
    /// relationship objects the repository returned.
    /// </summary>
    public class ExportService : IExportService
    {
        #region Declaration

        /// <summary>
        /// Source of evaluation-period exports; its methods return tasks that this class blocks on
        /// with Result.
        /// </summary>
        private readonly IEvaluationPeriodRepository _evaluationPeriodRepository;
        private readonly IApplicationPermissionRepository _applicationPermissionRepository;
        /// <summary>
        /// Supplies HasComplexRisks, which decides which column list the risk and heat-map tabs
        /// pass to ToDataTable.
        /// </summary>
        private readonly IApplicationSettingRepository _applicationSettingRepository;

        private readonly IReportRepository _reportRepository;
        /// <summary>
        /// Maps repository report objects to the Export* types that are then converted to
        /// DataTables.
        /// </summary>
        private readonly AutoMapper.IMapper _mapper;
        /// <summary>
        /// Resolves the TEXT_ keys below to localized text used for tab names, file names and
        /// yes/no cell values.
        /// </summary>
        private readonly IStringLocalizer<SharedTranslations> _sharedLocalizer;

        #endregion Declaration

        #region Resource file references

        /// <summary>
        /// These are resource keys, not display text: each is looked up through _sharedLocalizer,
        /// so a new or renamed constant needs a matching entry in the shared translations.
        /// </summary>
        private const string TEXT_COMPONENT = "TEXT_COMPONENT";
        private const string TEXT_PROCESS = "TEXT_PROCESS";
        private const string TEXT_OBJECTIVE = "TEXT_OBJECTIVE";
        private const string TEXT_REQUIREMENT = "TEXT_REQUIREMENT";
        private const string TEXT_RISK = "TEXT_RISK";
        private const string TEXT_RESPONSE = "TEXT_RESPONSE";
        private const string TEXT_TEST = "TEXT_TEST";
        private const string TEXT_FINDING = "TEXT_FINDING";
        private const string TEXT_ITEM_RELATIONSHIP = "TEXT_ITEM_RELATIONSHIP";
        private const string TEXT_APPLICATION_USERS = "TEXT_APPLICATION_USERS";
        private const string TEXT_REQUIREMENT_REPORT = "TEXT_REQUIREMENT_REPORT";
        private const string TEXT_TEST_STATUS_VIEW = "TEXT_TEST_STATUS_VIEW";
        private const string TEXT_OBJECTIVE_REPORT = "TEXT_OBJECTIVE_REPORT";
        private const string TEXT_RESPONSES_WITHOUT_TESTS = "TEXT_RESPONSES_WITHOUT_TESTS";
        private const string TEXT_RESPONSES_WITHOUT_RISKS = "TEXT_RESPONSES_WITHOUT_RISKS";
        private const string TEXT_RISKS_WITHOUT_RESPONSES = "TEXT_RISKS_WITHOUT_RESPONSES";
        private const string TEXT_REQUIREMENTS_WITHOUT_RESPONSES = "TEXT_REQUIREMENTS_WITHOUT_RESPONSES";
        private const string TEXT_OBJECTIVES_WITHOUT_RISKS = "TEXT_OBJECTIVES_WITHOUT_RISKS";
        private const string TEXT_FINDINGS = "TEXT_FINDINGS";
        private const string TEXT_DEFICIENCIES = "TEXT_DEFICIENCIES";
        private const string TEXT_REMEDIATION_DETAILS = "TEXT_REMEDIATION_DETAILS";
        private const string TEXT_REPORT = "TEXT_REPORT";
        private const string TEXT_RISK_HEAT_MAP = "TEXT_RISK_HEAT_MAP";
        private const string TEXT_RESPONSE_REPORT = "TEXT_RESPONSE_REPORT";
        private const string TEXT_YES = "TEXT_YES";
        private const string TEXT_NO = "TEXT_NO";
        private const string TEXT_AUDIT_LOG = "TEXT_AUDIT_LOG";

        #endregion Resource file references

        #region Tab and column set up
        /// <summary>
        /// Exported column names passed to ToDataTable next to the tab name; the risk and heat-map
        /// exports pick a longer or shorter list of them depending on the complex risk setting, so
        /// their spelling, spaces included, must match the exported columns.
        /// </summary>
        private const string PROPERTY_ID = "ID";
        private const string PROPERTY_POSSIBILITY_Of_OCCURRENCE = "Possibility Of Occurrence";
        private const string PROPERTY_POSSIBILITY_Of_OCCURRENCE_ID = "Possibility Of Occurrence ID";
        private const string PROPERTY_SIGNIFICANCE_OF_EFFECT = "Significance Of Effect";
        private const string PROPERTY_SIGNIFICANCE_OF_EFFECT_ID = "Significance Of Effect ID";
        private const string PROPERTY_RISK_LEVEL_ID = "Risk Level ID";
        private const string PROPERTY_RESIDUAL_RISK_LEVEL_ID = "Residual Risk Level ID";
        #endregion Tab and column set up

        #region Enums

        /// <summary>
        /// Order of elements in each tab is important!
        /// </summary>
        private enum FontStyles
        {
            /// <summary>
            /// Positions in the Fonts list AddStyleSheet appends: 0 is the empty default font, 1
            /// the bold size 25 header font.
            /// </summary>
            Default = 0,
            Header = 1
        }

        /// <summary>
        /// Positions in the Fills list of AddStyleSheet; slots 0 and 1 hold the none and gray125
        /// patterns that spreadsheet applications expect first, so custom fills start at 2.
        /// </summary>
        private enum FillStyles
        {
            Default = 0,
            Gray125 = 1,
            SolidGTPurple = 2,
            RequiredValue = 3,
            RequiredRelationship = 4,
            OptionalRelationship= 5
        }

        /// <summary>
        /// Positions in the Borders list: 0 draws no edges, 1 draws thick automatic-colour lines on
        /// all four sides.
        /// </summary>
        private enum BorderStyles
        {
            Default = 0,
            ThickBox = 1,
        }

        /// <summary>
        /// Positions in the CellFormats list and the values written to Cell.StyleIndex; 1 combines
        /// the header font, the purple fill and the thick box.
        /// </summary>
        private enum CellStyles
        {
            Default = 0,
            Header = 1
        }

        #endregion

        #region Variables

        /// <summary>
        /// Most characters an Excel cell holds; longer header or value text is cut to its first
        /// 32766 characters in PopulateWorkbook.
        /// </summary>
        private const int ExcelCellCharacterLimit = 32767;
        /// <summary>
        /// Excel's maximum tab name length; names over it are cut to their first 30 characters.
        /// </summary>
        private const int ExcelTabNameCharacterLimit = 31;

        #endregion

        #region Constructor

        /// <summary>
        /// Dependencies are stored without checks, so a null one only shows up when an export
        /// method first uses it.
        /// </summary>
        public ExportService(IEvaluationPeriodRepository evaluationPeriodRepository, IStringLocalizer<SharedTranslations> sharedLocalizer,
            IApplicationPermissionRepository applicationPermissionRepository, IReportRepository reportRepository, AutoMapper.IMapper mapper, IApplicationSettingRepository applicationSettingRepository)
        {
            _evaluationPeriodRepository = evaluationPeriodRepository;
            _sharedLocalizer = sharedLocalizer;
            _applicationPermissionRepository = applicationPermissionRepository;
            _reportRepository = reportRepository;
            _mapper = mapper;
            _applicationSettingRepository = applicationSettingRepository;
        }
        #endregion Constructor

        #region Private Methods
        /// <summary>
        /// Wraps a single table in a list, giving a one-tab workbook.
        /// </summary>
        private MemoryStream ExportToExcel(DTODataTable dataTable)
        {
            return ExportToExcel(new List<DTODataTable> { dataTable });
        }

        /// <summary>
        /// Builds the whole workbook in memory. The document is created with auto-save on, so
        /// disposing it at the end of the inner using writes every part into the stream, and the
        /// outer using then closes the stream. Callers therefore only call ToArray on the result,
        /// which MemoryStream still allows after it is closed; reading, seeking or writing the
        /// returned stream would throw.
        /// </summary>
        private MemoryStream ExportToExcel(IEnumerable<DTODataTable> dataTables)
        {
            using (var stream = new MemoryStream())
            {
                using (var spreadsheet = SpreadsheetDocument.Create(stream, SpreadsheetDocumentType.Workbook, true))
                {
                    var workbookPart = spreadsheet.AddWorkbookPart();
                    workbookPart.Workbook = new Workbook();

                    // The Sheets element must exist before PopulateWorkbook runs, since each call
                    // counts its children to number the new tab.
                    var sheets = workbookPart.Workbook.AppendChild(new Sheets());

                    // Tabs appear in the order the tables are enumerated.
                    foreach (var dataTable in dataTables)
                        PopulateWorkbook(workbookPart, sheets, dataTable);

                    // Cells carry only numeric style positions, so the styles part can be added
                    // after the sheets are filled.
                    AddStyleSheet(spreadsheet);

                    // Saves the workbook element; the worksheet parts are written out when the
                    // auto-saving document is disposed.
                    workbookPart.Workbook.Save();

                    // Returning inside both using blocks still runs both disposals before the
                    // caller receives the stream, so the package is complete but the stream is
                    // closed.
                    return stream;
                }
            }
        }

        /// <summary>
        /// Adds one worksheet part for dataTable, registers it in sheets, and writes a header row
        /// followed by one row per DataRow, with every value stored as an inline string. Both the
        /// header text and the per-row lookup come from columnNames, so the cleaned header is also
        /// the key used to read each row.
        /// </summary>
        private void PopulateWorkbook(WorkbookPart workbookPart, Sheets sheets, DTODataTable dataTable)
        {
            var workSheetPart = workbookPart.AddNewPart<WorksheetPart>();
            var worksheet = new Worksheet();
            var sheetData = new SheetData();

            // Sheets already appended count toward the id: the third table gets id 3 and, without
            // a TableName, the tab name "Sheet 3". This relies on the Sheet being appended only at
            // the end of this method.
            var sheetId = (sheets.Count() + 1).ToUInt32();
            var tabName = dataTable.TableName.IfNullFallbackTo($"Sheet {sheetId}");

            // A name CharacterCountIsOver reports as past the tab limit is cut to its first 30
            // characters.
            if (tabName.CharacterCountIsOver(ExcelTabNameCharacterLimit))
                tabName = tabName[..30];
            // Id ties the sheet entry to its worksheet part through the part's relationship id.
            var sheet = new Sheet()
            {
                Id = workbookPart.GetIdOfPart(workSheetPart),
                SheetId = sheetId,
                Name = tabName
            };

            // Only this header row sets RowIndex; data rows are appended after it without one.
            var row = new Row
            {
                RowIndex = 1
            };

            var columnNames = new List<string>();

            foreach (DataColumn col in dataTable.Columns)
            {
                var columnName = col.ColumnName;

                // Null names become empty so the string helpers below can run on them.
                if (columnName.IsNull()) columnName = string.Empty;

                // The header is the cleaned name, not ColumnName as is. The row loop later looks
                // values up in each DataRow by this same string, so the cleaning must leave a name
                // the DataRow indexer still resolves to a column, or that lookup throws.
                columnName = columnName.RemoveAllWhitespace().ToSentence(retainAcronyms: false);

                // Characters that XML forbids would make the sheet part unreadable, so they are
                // stripped.
                if (!columnName.IsValidXmlString())
                    columnName = columnName.RemoveInvalidXmlChars();

                // Over the cell limit, the header is cut to 32766 characters.
                if (columnName.CharacterCountIsOver(ExcelCellCharacterLimit))
                    columnName = columnName[..32766];

                columnNames.Add(columnName);

                var newCell = new Cell { DataType = CellValues.InlineString };
                newCell.InlineString = new InlineString { Text = new Text(columnName) };

                // Style index 1 points at the header cell format built in AddStyleSheet.
                newCell.StyleIndex = ((uint)CellStyles.Header).ToUInt32();

                row.AppendChild(newCell);
            }

            // InsertAt 0 keeps the header as the first child of sheetData.
            sheetData.InsertAt(row, 0);

            // One sheet row per DataRow, with one cell per header in header order.
            foreach (DataRow row1 in dataTable.Rows)
            {
                var newRow = new Row();
                columnNames.ForEach(column =>
                {
                    // The value is found by the cleaned header text; DBNull values become empty
                    // strings through ToString.
                    var cellValue = row1[column].ToString();

                    if (cellValue.IsNull()) cellValue = string.Empty;

                    // The same XML character cleanup as for headers, applied to each value.
                    if (!cellValue.IsValidXmlString())
                        cellValue = cellValue.RemoveInvalidXmlChars();

                    // The same 32766-character cut as for headers.
                    if (cellValue.CharacterCountIsOver(ExcelCellCharacterLimit))
                        cellValue = cellValue[..32766];

                    // Every value, numbers and dates included, is written as inline text with the
                    // default style 0.
                    newRow.AppendChild(new Cell
                    {
                        DataType = CellValues.InlineString,
                        InlineString = new InlineString { Text = new Text(cellValue.IfNullFallbackTo(string.Empty)) },
                        StyleIndex = ((uint)CellStyles.Default).ToUInt32()
                    });
                });

                sheetData.AppendChild(newRow);
            }

            // The column widths element goes in before sheetData because the worksheet schema
            // requires cols to come first.
            worksheet.AppendChild(AutoSizeColumns(sheetData));
            worksheet.AppendChild(sheetData);
            workSheetPart.Worksheet = worksheet;

            // Appending the Sheet last is what makes the next call's count produce the next id.
            sheets.AppendChild(sheet);
        }

        /// <summary>
        /// Turns the widest text per column position into Column width entries. Each width is
        /// clamped to 42..117 characters and then run through a character-to-pixel-and-back
        /// conversion with 7 pixels per character and 5 pixels of padding. For example, a width of
        /// 42 is stored as 42.07.
        /// </summary>
        private OOXMLColumns AutoSizeColumns(SheetData sheetData)
        {
            const int widthModifer = 7;
            var maxColWidthList = GetMaxCharacterWidth(sheetData).ToList();
            var columns = new OOXMLColumns();

            maxColWidthList.ForEach(item =>
            {
                // Widths below 42 become 42 and widths above 117 become 117, so every column lands
                // between roughly 42 and 117 characters.
                var width = item.Value < 42 ? 42 : item.Value;
                width = width > 117 ? 117 : width;

                // Characters plus padding, rounded down to 1/256 of a character: for 42,
                // (42*7+5)/7*256 = 10934.86, truncated to 10934, /256 = 42.7109375.
                var computedWidth = (Math.Truncate(((width * widthModifer) + 5) / (double)widthModifer * 256) / 256);
                // Back to pixels with an 18/256 rounding term: (10934 + 18)/256*7 = 299.46875.
                var calculatedWidth = Math.Truncate(256 * computedWidth + Math.Truncate((double)128 / (double)7)) / (double)256 * (double)7;
                // Pixels minus padding, expressed as characters and rounded to two decimals:
                // (299.46875 - 5)/7 = 42.0670, giving 42.07.
                var computedMaxDigitWidth = Math.Truncate((calculatedWidth - 5) / widthModifer * 100 + 0.5) / 100;

                // Min and Max are both the 1-based column number, so each entry covers exactly one
                // column; key 0 becomes column 1.
                var column = new OOXMLColumn
                {
                    BestFit = true,
                    Min = ((uint)item.Key + 1).ToUInt32(),
                    Max = ((uint)item.Key + 1).ToUInt32(),
                    CustomWidth = true,
                    Width = computedMaxDigitWidth
                };
                columns.Append(column);
            });

            return columns;
        }

        /// <summary>
        /// Returns, for each 0-based cell position, the largest length seen in any row, the header
        /// row included. Cells are matched by their order within the row, which lines up with
        /// columns because PopulateWorkbook writes one cell per header in every row.
        /// </summary>
        private Dictionary<int, int> GetMaxCharacterWidth(SheetData sheetData)
        {
            //iterate over all cells getting a max char value for each column
            var maxColWidth = new Dictionary<int, int>();
            var rows = sheetData.Elements<Row>();
            rows.ToList().ForEach(row =>
            {
                var cells = row.Elements<Cell>().ToList();
                for (var i = 0; i < cells.Count(); i++)
                {
                    var cell = cells[i];
                    // Length of the string ToString gives for the cell's InlineString, or 0 when
                    // the cell has none.
                    var cellValue = cell.InlineString?.ToString()??string.Empty;
                    var cellTextLength = cellValue.Length;
                    // A zero length counts as 42, the same as the lower bound AutoSizeColumns
                    // applies.
                    if(cellTextLength.IsZero())
                        cellTextLength = 42;

                    // The first row to reach a position sets its value; later rows can only raise
                    // it.
                    if (maxColWidth.ContainsKey(i))
                    {
                        var current = maxColWidth[i];
                        if (cellTextLength > current)
                        {
                            maxColWidth[i] = cellTextLength;
                        }
                    }
                    else
                    {
                        maxColWidth.Add(i, cellTextLength);
                    }
                }
            });

            return maxColWidth;
        }

        /// <summary>
        /// Writes the styles part. Each collection is appended in the same order as its enum, so
        /// FontStyles, FillStyles, BorderStyles and CellStyles values work directly as ids.
        /// Inserting or reordering an entry here without changing the enum shifts the look of every
        /// cell that uses a later position.
        /// </summary>
        private void AddStyleSheet(SpreadsheetDocument spreadsheet)
        {
            var stylePart = spreadsheet?.WorkbookPart.AddNewPart<WorkbookStylesPart>();

            var stylesheet = new Stylesheet();

            // Font 0, with no properties set, used by default cells.
            var font = new Font();

            // FontStyles.Header 
            var headerFont = new Font(new Bold())
            {
                FontSize = new FontSize { Val = 25 },
                Color = new Color { Rgb = "FFFFFF" }
            };

            // The append order fixes the ids: default font 0, header font 1.
            var fonts = new Fonts();
            fonts.Append(font);
            fonts.Append(headerFont);

            // Fill 0, no pattern.
            var fillPlain = new Fill
            {
                PatternFill = new PatternFill { PatternType = PatternValues.None }
            };

            // Fill 1; keeping gray125 in the second slot is what puts the custom fills at 2 and
            // above.
            var fillGray125 = new Fill
            {
                PatternFill = new PatternFill { PatternType = PatternValues.Gray125 }
            };

            // Fills 3 to 5 are solid fills sharing the same foreground colour value.
            var requiredFill = new Fill
            {
                PatternFill = new PatternFill
                {
                    PatternType = PatternValues.Solid,
                    ForegroundColor = new ForegroundColor { Rgb = "FFF2CC" }
                }
            };

            var requiredRelationship = new Fill
            {
                PatternFill = new PatternFill
                {
                    PatternType = PatternValues.Solid,
                    ForegroundColor = new ForegroundColor { Rgb = "FFF2CC" }
                }
            };
            var optionalRelationship = new Fill
            {
                PatternFill = new PatternFill
                {
                    PatternType = PatternValues.Solid,
                    ForegroundColor = new ForegroundColor { Rgb = "FFF2CC" }
                }
            };

            // Fill 2, the solid fill the header cell format uses.
            var solidPurple = new Fill
            {
                PatternFill = new PatternFill
                {
                    PatternType = PatternValues.Solid,
                    ForegroundColor = new ForegroundColor { Rgb = "502C7C" }
                }
            };

            // The append order sets the ids none 0, gray125 1, purple 2, required 3, required
            // relationship 4 and optional relationship 5, matching FillStyles.
            var fills = new Fills();
            fills.Append(fillPlain);
            fills.Append(fillGray125);
            fills.Append(solidPurple);
            fills.Append(requiredFill);
            fills.Append(requiredRelationship);
            fills.Append(optionalRelationship);

            // Border 0 draws nothing; border 1 below is the thick box.
            var borderPlain = new Border();
            var borderThickBox = new Border
            {
                LeftBorder = new LeftBorder
                {
                    Color = new Color { Auto = true },
                    Style = BorderStyleValues.Thick,
                },
                RightBorder = new RightBorder
                {
                    Color = new Color { Auto = true },
                    Style = BorderStyleValues.Thick
                },
                TopBorder = new TopBorder
                {
                    Color = new Color { Auto = true },
                    Style = BorderStyleValues.Thick
                },
                BottomBorder = new BottomBorder
                {
                    Color = new Color { Auto = true },
                    Style = BorderStyleValues.Thick
                }
            };

            // The append order sets plain 0 and thick box 1, matching BorderStyles.
            var borders = new Borders();
            borders.Append(borderPlain);
            borders.Append(borderThickBox);

            //CellStyles.Default
            var defaultCellFormat = new CellFormat
            {
                FontId = ((uint)FontStyles.Default).ToUInt32(),
                FillId = ((uint)FillStyles.Default).ToUInt32(),
                BorderId = ((uint)BorderStyles.Default).ToUInt32()
            };

            // Format 1: header font, purple fill and thick box, with ApplyFill and ApplyBorder set
            // so the fill and border take effect.
            var headerCellFormat = new CellFormat
            {
                FontId = ((uint)FontStyles.Header).ToUInt32(),
                FillId = ((uint)FillStyles.SolidGTPurple).ToUInt32(),
                BorderId = ((uint)BorderStyles.ThickBox).ToUInt32(),
                ApplyFill = true,
                ApplyBorder = true
            };

            // The append order gives the StyleIndex values 0 and 1 that PopulateWorkbook writes.
            var cellFormats = new CellFormats();
            cellFormats.Append(defaultCellFormat);
            cellFormats.Append(headerCellFormat);

            // Fonts, fills, borders, then cell formats: the order the stylesheet schema requires.
            stylesheet.Append(fonts);
            stylesheet.Append(fills);
            stylesheet.Append(borders);
            stylesheet.Append(cellFormats);

            stylePart.Stylesheet = stylesheet;
            stylePart.Stylesheet.Save();
        }

        /// <summary>
        /// Replaces a source or target type of exactly "Process" (case-sensitive) on each
        /// relationship with the localized process text, changing the objects in place. Callers run
        /// it before the relationships are converted to a DataTable so the tab shows the localized
        /// word; other types keep their stored text.
        /// </summary>
        private void LocalizeProcessType(ExportEvaluationPeriod exportEvaluationPeriod)
        {
            foreach (var item in exportEvaluationPeriod.ExportItemRelationships)
            {
                if (item.SourceType.Equals("Process"))
                    item.SourceType = _sharedLocalizer[TEXT_PROCESS];

                if (item.TargetType.Equals("Process"))
                    item.TargetType = _sharedLocalizer[TEXT_PROCESS];
            }
        }
        #endregion Private Methods

        #region IExportService Implementation

        /// <summary>
        /// Generic one-tab export. Without a tableName, the name GetClassName returns for the first
        /// element becomes both tab and file name, so an empty sequence with no name throws from
        /// First. The file name ends with DateTime.UtcNow in the current culture's default format.
        /// </summary>
        public ExternalFile BuildExportFile<T>(IEnumerable<T> dataToExport, string tableName = null)
        {
            if (tableName.IsNull())
                tableName = dataToExport.First().GetClassName();

            var stream = ExportToExcel(dataToExport.ToList().ToDataTable(tableName));
            var file = new ExternalFile
            {
                Content = stream.ToArray(),
                ContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
                Name = $"{tableName}_{DateTime.UtcNow}.xlsx"
            };

            return file;
        }

        /// <summary>
        /// Audit log export. Each entry's Id is overwritten with its EntityKey on the caller's own
        /// objects, and entries are ordered with the newest LoggedDate first. "Entity Key" is
        /// passed to ToDataTable next to the tab name, the way the other exports pass "ID".
        /// </summary>
        public ExternalFile ChangeLog(IEnumerable<Data.DTOModels.ChangeLog> changeLog)
        {
            var changeLogList = changeLog.ToList();

            foreach (var log in changeLogList)
            {
                log.Id = log.EntityKey;
            }

            var stream = ExportToExcel(changeLogList.OrderByDescending(log => log.LoggedDate).ToList().ToDataTable(_sharedLocalizer[TEXT_AUDIT_LOG], "Entity Key"));
            var file = new ExternalFile
            {
                Content = stream.ToArray(),
                ContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
                Name = $"{_sharedLocalizer[TEXT_AUDIT_LOG]}_{DateTime.UtcNow}.xlsx"
            };

            return file;
        }

        /// <summary>
        /// Full evaluation-period export. Only requested item types get tabs, always in the fixed
        /// order component, objective, process, requirement, risk, response, test, finding,
        /// whatever order itemsToExport lists them in, and a repeated entry still gives one tab.
        /// The item relationship tab is added last every time. Exceptions are written to Trace and
        /// rethrown with their original stack.
        /// </summary>
        public ExternalFile EvaluationPeriodContent(Guid evaluationPeriodID, IEnumerable<ItemTypeEnum> itemsToExport)
        {
            try
            {
                // Result blocks until the repository task finishes; a faulted task surfaces here
                // as an AggregateException.
                var evaluationPeriodData = _evaluationPeriodRepository.ExportEvaluationPeriod(evaluationPeriodID, itemsToExport).Result;

                var dataTables = new List<DTODataTable>();

                // Read even when no risk tab is requested.
                var complexRisksEnabled = _applicationSettingRepository.HasComplexRisks().Result;

                if (itemsToExport.Contains(ItemTypeEnum.Component))
                    dataTables.Add(evaluationPeriodData.ExportComponents.ToList().ToDataTable(_sharedLocalizer[TEXT_COMPONENT], PROPERTY_ID));

                if (itemsToExport.Contains(ItemTypeEnum.Objective))
                    dataTables.Add(evaluationPeriodData.ExportObjectives.ToList().ToDataTable(_sharedLocalizer[TEXT_OBJECTIVE], PROPERTY_ID));

                if (itemsToExport.Contains(ItemTypeEnum.Process))
                    dataTables.Add(evaluationPeriodData.ExportProcesses.ToList().ToDataTable(_sharedLocalizer[TEXT_PROCESS], PROPERTY_ID));

                if (itemsToExport.Contains(ItemTypeEnum.Requirement))
                    dataTables.Add(evaluationPeriodData.ExportRequirements.ToList().ToDataTable(_sharedLocalizer[TEXT_REQUIREMENT], PROPERTY_ID));

                // The setting-off list also names the possibility of occurrence and significance
                // of effect columns, which is how those complex risk fields stay off the tab
                // unless the setting is on.
                if (itemsToExport.Contains(ItemTypeEnum.Risk))
                {
                    // Add the complex risk fields if they are enabled
                    dataTables.Add(complexRisksEnabled ?
                        evaluationPeriodData.ExportRisks.ToList().ToDataTable(_sharedLocalizer[TEXT_RISK], new List<string>()
                        { PROPERTY_ID, PROPERTY_POSSIBILITY_Of_OCCURRENCE_ID, PROPERTY_SIGNIFICANCE_OF_EFFECT_ID, PROPERTY_RISK_LEVEL_ID, PROPERTY_RESIDUAL_RISK_LEVEL_ID }) : 
                        evaluationPeriodData.ExportRisks.ToList().ToDataTable(_sharedLocalizer[TEXT_RISK], new List<string>()
                        { PROPERTY_ID, PROPERTY_POSSIBILITY_Of_OCCURRENCE, PROPERTY_POSSIBILITY_Of_OCCURRENCE_ID, PROPERTY_SIGNIFICANCE_OF_EFFECT, PROPERTY_SIGNIFICANCE_OF_EFFECT_ID, PROPERTY_RISK_LEVEL_ID, PROPERTY_RESIDUAL_RISK_LEVEL_ID }));
                }

                if (itemsToExport.Contains(ItemTypeEnum.Response))
                    dataTables.Add(evaluationPeriodData.ExportResponses.ToList().ToDataTable(_sharedLocalizer[TEXT_RESPONSE], PROPERTY_ID));
                if (itemsToExport.Contains(ItemTypeEnum.Test))
                    dataTables.Add(evaluationPeriodData.ExportTests.ToList().ToDataTable(_sharedLocalizer[TEXT_TEST], PROPERTY_ID));
                if (itemsToExport.Contains(ItemTypeEnum.Finding))
                    dataTables.Add(evaluationPeriodData.ExportFindings.ToList().ToDataTable(_sharedLocalizer[TEXT_FINDING], PROPERTY_ID));

                // Must run before the relationships become a table below.
                LocalizeProcessType(evaluationPeriodData);

                // Added even when itemsToExport is empty, so the workbook always has at least this
                // tab.
                dataTables.Add(evaluationPeriodData.ExportItemRelationships.ToList().ToDataTable(_sharedLocalizer[TEXT_ITEM_RELATIONSHIP], PROPERTY_ID));

                var stream = ExportToExcel(dataTables);
                // The file name starts with the evaluation period's Description.
                var file = new ExternalFile
                {
                    Content = stream.ToArray(),
                    ContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
                    Name = $"{evaluationPeriodData.Description}_{DateTime.UtcNow}.xlsx"
                };

                return file;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex);
                throw;
            }
        }
        /// <summary>
        /// Two tabs: the objectives the repository call returns, then their item relationships with
        /// process types localized first.
        /// </summary>
        public ExternalFile ObjectivesWithoutRisks(Guid evaluationPeriodID)
        {
            var exportEvaluationPeriod = _evaluationPeriodRepository.ExportObjectivesWithoutRisks(evaluationPeriodID).Result;

            LocalizeProcessType(exportEvaluationPeriod);

            var dataTables = new List<DTODataTable> {
                exportEvaluationPeriod.ExportObjectives.ToList().ToDataTable(_sharedLocalizer[TEXT_OBJECTIVE], PROPERTY_ID),
                exportEvaluationPeriod.ExportItemRelationships.ToList().ToDataTable(_sharedLocalizer[TEXT_ITEM_RELATIONSHIP], PROPERTY_ID)
            };

            var stream = ExportToExcel(dataTables);
            var file = new ExternalFile
            {
                Content = stream.ToArray(),
                ContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
                Name = $"{_sharedLocalizer[TEXT_OBJECTIVES_WITHOUT_RISKS]}_{DateTime.UtcNow}.xlsx"
            };

            return file;
        }

        /// <summary>
        /// Two tabs: the requirements the repository call returns, then their item relationships
        /// with process types localized first.
        /// </summary>
        public ExternalFile RequirementsWithoutResponses(Guid evaluationPeriodID)
        {
            var exportEvaluationPeriod = _evaluationPeriodRepository.ExportRequirementsWithoutResponses(evaluationPeriodID).Result;

            LocalizeProcessType(exportEvaluationPeriod);

            var dataTables = new List<DTODataTable>
            {
                exportEvaluationPeriod.ExportRequirements.ToList().ToDataTable(_sharedLocalizer[TEXT_REQUIREMENT], PROPERTY_ID),
                exportEvaluationPeriod.ExportItemRelationships.ToList().ToDataTable(_sharedLocalizer[TEXT_ITEM_RELATIONSHIP], PROPERTY_ID)
            };

            var stream = ExportToExcel(dataTables);
            var file = new ExternalFile
            {
                Content = stream.ToArray(),
                ContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
                Name = $"{_sharedLocalizer[TEXT_REQUIREMENTS_WITHOUT_RESPONSES]}_{DateTime.UtcNow}.xlsx"
            };

            return file;
        }

        /// <summary>
        /// Exports risks that have no responses, together with their relationships.
        /// </summary>
        public ExternalFile RisksWithoutResponses(Guid evaluationPeriodID)
        {
            // Exceptions are traced and rethrown unchanged.
            try
            {
                // The setting picks the same risk column lists as EvaluationPeriodContent, so both
                // exports show the same risk columns.
                var complexRisksEnabled = _applicationSettingRepository.HasComplexRisks().Result;
                var exportEvaluationPeriod = _evaluationPeriodRepository.ExportRisksWithoutResponses(evaluationPeriodID).Result;

                LocalizeProcessType(exportEvaluationPeriod);

                var dataTables = new List<DTODataTable>
                {
                    //include additional columns dependent on feature flags
                    complexRisksEnabled ?
                    exportEvaluationPeriod.ExportRisks.ToList().ToDataTable(_sharedLocalizer[TEXT_RISK], new List<string>()
                    { PROPERTY_ID, PROPERTY_POSSIBILITY_Of_OCCURRENCE_ID, PROPERTY_SIGNIFICANCE_OF_EFFECT_ID, PROPERTY_RISK_LEVEL_ID, PROPERTY_RESIDUAL_RISK_LEVEL_ID}) :
                    exportEvaluationPeriod.ExportRisks.ToList().ToDataTable(_sharedLocalizer[TEXT_RISK], new List<string>()
                    { PROPERTY_ID, PROPERTY_POSSIBILITY_Of_OCCURRENCE, PROPERTY_POSSIBILITY_Of_OCCURRENCE_ID, PROPERTY_SIGNIFICANCE_OF_EFFECT, PROPERTY_SIGNIFICANCE_OF_EFFECT_ID, PROPERTY_RISK_LEVEL_ID, PROPERTY_RESIDUAL_RISK_LEVEL_ID}),
                    exportEvaluationPeriod.ExportItemRelationships.ToList().ToDataTable(_sharedLocalizer[TEXT_ITEM_RELATIONSHIP], PROPERTY_ID)
                };

                var stream = ExportToExcel(dataTables);
                var file = new ExternalFile
                {
                    Content = stream.ToArray(),
                    ContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
                    Name = $"{_sharedLocalizer[TEXT_RISKS_WITHOUT_RESPONSES]}_{DateTime.UtcNow}.xlsx"
                };

                return file;
            }
            catch (Exception ex) { Trace.WriteLine(ex); throw; }
        }

        /// <summary>
        /// Two tabs: the responses returned for responses without risks, then their localized item
        /// relationships.
        /// </summary>
        public ExternalFile ResponsesWithoutRisks(Guid evaluationPeriodID)
        {
            var exportEvaluationPeriod = _evaluationPeriodRepository.ExportResponsesWithoutRisks(evaluationPeriodID).Result;

            LocalizeProcessType(exportEvaluationPeriod);

            var dataTables = new List<DTODataTable>
            {
                exportEvaluationPeriod.ExportResponses.ToList().ToDataTable(_sharedLocalizer[TEXT_RESPONSE], PROPERTY_ID),
                exportEvaluationPeriod.ExportItemRelationships.ToList().ToDataTable(_sharedLocalizer[TEXT_ITEM_RELATIONSHIP], PROPERTY_ID)
            };

            var stream = ExportToExcel(dataTables);
            var file = new ExternalFile
            {
                Content = stream.ToArray(),
                ContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
                Name = $"{_sharedLocalizer[TEXT_RESPONSES_WITHOUT_RISKS]}_{DateTime.UtcNow}.xlsx"
            };

            return file;
        }

        /// <summary>
        /// Two tabs: the responses returned for responses without tests, then their localized item
        /// relationships.
        /// </summary>
        public ExternalFile ResponsesWithoutTests(Guid evaluationPeriodID)
        {
            var exportEvaluationPeriod = _evaluationPeriodRepository.ExportResponsesWithoutTests(evaluationPeriodID).Result;

            LocalizeProcessType(exportEvaluationPeriod);

            var dataTables = new List<DTODataTable>
            {
                exportEvaluationPeriod.ExportResponses.ToList().ToDataTable(_sharedLocalizer[TEXT_RESPONSE], PROPERTY_ID),
                exportEvaluationPeriod.ExportItemRelationships.ToList().ToDataTable(_sharedLocalizer[TEXT_ITEM_RELATIONSHIP], PROPERTY_ID)
            };

            var stream = ExportToExcel(dataTables);
            var file = new ExternalFile
            {
                Content = stream.ToArray(),
                ContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
                Name = $"{_sharedLocalizer[TEXT_RESPONSES_WITHOUT_TESTS]}_{DateTime.UtcNow}.xlsx"
            };

            return file;
        }

        /// <summary>
        /// Two tabs: a one-row summary mapped from the whole report, then one row per ReportData
        /// entry, with two fields rewritten as display text after mapping.
        /// </summary>
        public ExternalFile RequirementReport(RequirementsReportRequest requirementsReportRequest)
        {
            var requirementsReport = _reportRepository.GetRequirementReportData(requirementsReportRequest, true).Result;

            var exportRequirementsReports = new List<ExportRequirementsReport>
            {
                _mapper.Map<ExportRequirementsReport>(requirementsReport)
            };

            var exportRequirementsReportTableRows = new List<ExportRequirementsReportTableRow>();

            foreach (var reportTableRow in requirementsReport.ReportData)
            {
                var exportRow = _mapper.Map<ExportRequirementsReportTableRow>(reportTableRow);
                // TestStatus is empty when null; otherwise the enum name is turned into sentence
                // text by EnumToString and ToSentence.
                exportRow.TestStatus = reportTableRow.TestStatus.IsNull() ? string.Empty : reportTableRow.TestStatus.Value.EnumToString().ToSentence(retainAcronyms: false);
                // SpecifiedResponse is empty when null; otherwise ToBoolean picks the localized
                // yes or no.
                exportRow.SpecifiedResponse = reportTableRow.SpecifiedResponse.IsNull() ? string.Empty : reportTableRow.SpecifiedResponse.ToBoolean() ? _sharedLocalizer[TEXT_YES] : _sharedLocalizer[TEXT_NO];
                exportRequirementsReportTableRows.Add(exportRow);
            }

            var dataTables = new List<DTODataTable>
            {
                exportRequirementsReports.ToDataTable(_sharedLocalizer[TEXT_REPORT]),
                exportRequirementsReportTableRows.ToDataTable(_sharedLocalizer[TEXT_REQUIREMENT_REPORT])
            };
            var stream = ExportToExcel(dataTables);
            var file = new ExternalFile
            {
                Content = stream.ToArray(),
                ContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
                Name = $"{_sharedLocalizer[TEXT_REQUIREMENT_REPORT]}_{DateTime.UtcNow}.xlsx"
            };

            return file;
        }

        /// <summary>
        /// A one-row summary tab followed by the report rows, which AutoMapper maps as a whole list
        /// with no per-row changes.
        /// </summary>
        public ExternalFile TestStatusViewReport(TestStatusViewReportRequest testStatusViewReportRequest)
        {
            var testStatusViewReport = _reportRepository.GetTestStatusViewReportData(testStatusViewReportRequest, true).Result;
            var exportTestStatusViewReports = new List<ExportTestStatusViewReport>
            {
                _mapper.Map<ExportTestStatusViewReport>(testStatusViewReport)
            };

            var exportTestStatusViewReportTableRows = _mapper.Map<List<ExportTestStatusViewReportTableRow>>(testStatusViewReport.ReportData);

            var dataTables = new List<DTODataTable>
            {
                exportTestStatusViewReports.ToDataTable(_sharedLocalizer[TEXT_REPORT]),
                exportTestStatusViewReportTableRows.ToDataTable(_sharedLocalizer[TEXT_TEST_STATUS_VIEW])
            };

            var stream = ExportToExcel(dataTables);
            var file = new ExternalFile
            {
                Content = stream.ToArray(),
                ContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
                Name = $"{_sharedLocalizer[TEXT_TEST_STATUS_VIEW]}_{DateTime.UtcNow}.xlsx"
            };

            return file;
        }

        /// <summary>
        /// Same two-tab layout as the test status view: a summary row, then the rows AutoMapper
        /// maps as a list.
        /// </summary>
        public ExternalFile ObjectivesReport(ObjectivesReportRequest objectivesReportRequest)
        {
            var objectiveReport = _reportRepository.GetObjectivesReportData(objectivesReportRequest, true).Result;
            var exportObjectiveReports = new List<ExportObjectivesReport>
            {
                _mapper.Map<ExportObjectivesReport>(objectiveReport)
            };

            var exportObjectiveReportTableRows = _mapper.Map<List<ExportObjectivesReportTableRow>>(objectiveReport.ReportData);

            var dataTables = new List<DTODataTable>
            {
                exportObjectiveReports.ToDataTable(_sharedLocalizer[TEXT_REPORT]),
                exportObjectiveReportTableRows.ToDataTable(_sharedLocalizer[TEXT_OBJECTIVE_REPORT])
            };

            var stream = ExportToExcel(dataTables);
            var file = new ExternalFile
            {
                Content = stream.ToArray(),
                ContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
                Name = $"{_sharedLocalizer[TEXT_OBJECTIVE_REPORT]}_{DateTime.UtcNow}.xlsx"
            };

            return file;
        }

        /// <summary>
        /// Summary tab plus heat-map rows. With complex risks on, no column list is passed; with it
        /// off, the possibility of occurrence and significance of effect columns are named so they
        /// are left out.
        /// </summary>
        public ExternalFile RiskHeatMapReport(RiskHeatMapReportRequest riskHeatMapReportRequest)
        {
            // Get the report data
            var reportResult = _reportRepository.GetRiskHeatMapData(riskHeatMapReportRequest, true).Result;

            // Report
            var exportObj = new List<ExportRiskHeatMapReport>()
            {
                _mapper.Map<ExportRiskHeatMapReport>(reportResult)
            };

            // Report data
            var exportReport = _mapper.Map<List<ExportRiskHeatMapReportTableRow>>(reportResult.ReportData);

            // Check for complex risk feature
            var complexRisksEnabled = _applicationSettingRepository.HasComplexRisks().Result;

            // Build the excel file
            var dataTables = new List<DTODataTable>
            {
                exportObj.ToDataTable(_sharedLocalizer[TEXT_REPORT]),
                complexRisksEnabled ?
                    exportReport.ToDataTable(_sharedLocalizer[TEXT_RISK_HEAT_MAP]) :
                    exportReport.ToDataTable(_sharedLocalizer[TEXT_RISK_HEAT_MAP], new List<string>() { PROPERTY_POSSIBILITY_Of_OCCURRENCE, PROPERTY_SIGNIFICANCE_OF_EFFECT })
            };

            var stream = ExportToExcel(dataTables);

            var file = new ExternalFile
            {
                Content = stream.ToArray(),
                ContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
                Name = $"{_sharedLocalizer[TEXT_RISK_HEAT_MAP]}_{DateTime.UtcNow}.xlsx"
            };

            return file;
        }

        /// <summary>
        /// Summary tab plus one row per ReportData entry, each mapped and then given display text
        /// for IsSpecificResponse.
        /// </summary>
        public ExternalFile ResponseReport(ResponseReportRequest responseReportRequest)
        {
            var responseReport = _reportRepository.GetResponseReportData(responseReportRequest, true).Result;

            var exportReport = new List<ExportResponseReport>
            {
                _mapper.Map<ExportResponseReport>(responseReport)
            };

            var tableRows = new List<ExportResponseReportTableRow>();

            foreach (var reportTableRow in responseReport.ReportData)
            {
                var exportRow = _mapper.Map<ExportResponseReportTableRow>(reportTableRow);
                // The boolean becomes the localized yes or no text.
                exportRow.IsSpecificResponse = reportTableRow.IsSpecificResponse ? _sharedLocalizer[TEXT_YES] : _sharedLocalizer[TEXT_NO];
                tableRows.Add(exportRow);
            }

            var dataTables = new List<DTODataTable>
            {
                exportReport.ToDataTable(_sharedLocalizer[TEXT_REPORT]),
                tableRows.ToDataTable(_sharedLocalizer[TEXT_RESPONSE_REPORT])
            };

            var stream = ExportToExcel(dataTables);

            var file = new ExternalFile
            {
                Content = stream.ToArray(),
                ContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
                Name = $"{_sharedLocalizer[TEXT_RESPONSE_REPORT]}_{DateTime.UtcNow}.xlsx"
            };

            return file;
        }

        /// <summary>
        /// Six tabs in three pairs, findings, deficiencies and remediation details, each pair being
        /// a one-row summary tab followed by its rows tab. Each section's summary and rows come
        /// from its own sub-report of the single repository result.
        /// </summary>
        public ExternalFile FindingDeficiencyReport(FindingDeficiencyReportRequest findingDeficiencyReportRequest)
        {
            var findingDeficiencyReport = _reportRepository.GetFindingDeficiencyReportData(findingDeficiencyReportRequest, true).Result;

            var dataTables = new List<DTODataTable>();

            var exportFindingsReports = new List<ExportFindingsReport>
            {
                _mapper.Map<ExportFindingsReport>(findingDeficiencyReport.FindingsReport)
            };

            var exportFindingsReportTableRows = _mapper.Map<List<ExportFindingsReportTableRow>>(findingDeficiencyReport.FindingsReport.ReportData);

            var exportDeficiencyReports = new List<ExportDeficienciesReport>
            {
                _mapper.Map<ExportDeficienciesReport>(findingDeficiencyReport.DeficienciesReport)
            };

            var exportDeficiencyReportTableRows = _mapper.Map<List<ExportDeficienciesReportTableRow>>(findingDeficiencyReport.DeficienciesReport.ReportData);

            var exportRemediationDetailsReports = new List<ExportRemediationDetailsReport>
            {
                _mapper.Map<ExportRemediationDetailsReport>(findingDeficiencyReport.RemediationDetailsReport)
            };

            var exportRemediationDetailsReportTableRows = _mapper.Map<List<ExportRemediationDetailsReportTableRow>>(findingDeficiencyReport.RemediationDetailsReport.ReportData);

            // Summary tab names join two localized words with a space; PopulateWorkbook cuts them
            // to 30 characters if they exceed the tab limit.
            dataTables.Add(exportFindingsReports.ToDataTable($"{_sharedLocalizer[TEXT_FINDINGS]} {_sharedLocalizer[TEXT_REPORT]}"));
            dataTables.Add(exportFindingsReportTableRows.ToDataTable(_sharedLocalizer[TEXT_FINDINGS]));

            dataTables.Add(exportDeficiencyReports.ToDataTable($"{_sharedLocalizer[TEXT_DEFICIENCIES]} {_sharedLocalizer[TEXT_REPORT]}"));
            dataTables.Add(exportDeficiencyReportTableRows.ToDataTable(_sharedLocalizer[TEXT_DEFICIENCIES]));

            dataTables.Add(exportRemediationDetailsReports.ToDataTable($"{_sharedLocalizer[TEXT_REMEDIATION_DETAILS]} {_sharedLocalizer[TEXT_REPORT]}"));
            dataTables.Add(exportRemediationDetailsReportTableRows.ToDataTable(_sharedLocalizer[TEXT_REMEDIATION_DETAILS]));


            var stream = ExportToExcel(dataTables);
            // Unlike the other exports, this file name separates its parts with spaces rather than
            // underscores.
            var file = new ExternalFile
            {
                Content = stream.ToArray(),
                ContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
                Name = $"{_sharedLocalizer[TEXT_FINDINGS]} {_sharedLocalizer[TEXT_DEFICIENCIES]} {DateTime.UtcNow}.xlsx"
            };

            return file;
        }

        /// <summary>
        /// One tab holding every permission row the repository returns, named with the localized
        /// application users text.
        /// </summary>
        public ExternalFile AllApplicationPermissions()
        {
            var applicationPermissions = _applicationPermissionRepository.ExportAllApplicationPermissions().Result;
            var stream = ExportToExcel(applicationPermissions.ToList().ToDataTable(_sharedLocalizer[TEXT_APPLICATION_USERS]));
            var file = new ExternalFile
            {
                Content = stream.ToArray(),
                ContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
                Name = $"{_sharedLocalizer[TEXT_APPLICATION_USERS]}_{DateTime.UtcNow}.xlsx"
            };

            return file;
        }
        #endregion IExportService Implementation
    }
}

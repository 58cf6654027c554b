/*
 * Writes a TRANCOL result document to an HTML file as a set of printable pages, each a grid of
 * rows against a group of columns. Write opens the file, emits the html element, then calls
 * WriteHeader for the head and style sheet and WriteBody for the content. WriteBody picks full or
 * filtered rows and columns, can sort them, and cuts them into row sets and column sets. It then
 * calls WritePage once per pair, passing a running page number. Page size, sorting and font size
 * come from static MainWindow settings, and number formatting comes from the static
 * TrancolDocument.DisplayFormat.
 */
using System;
using System.IO;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Web.UI;
using System.Reflection;
using System.Linq;

namespace BelneLia.PIMS.AO.XLPTCViewer
{
    /// <summary>
    /// Stateless helper with only static methods; everything it needs is passed in or read from
    /// MainWindow and TrancolDocument statics.
    /// </summary>
    class HtmlExport
    {
        /// <summary>
        /// Returns true only if every part of the document was written without an exception; any
        /// exception, including one from opening the file, is caught and gives false. fullReport
        /// selects AllRows/AllColumns instead of Rows/Columns.
        /// </summary>
        internal static bool Write(TrancolDocument doc, string filename, bool fullReport)
        {
            bool rc = false;

            try
            {
                // The StreamWriter is created with its default encoding and overwrites an existing
                // file; the using block and the finally Close both release it even when writing
                // throws.
                using (HtmlTextWriter htmlWriter = new HtmlTextWriter(new StreamWriter(filename)))
                {
                    try
                    {
                        // Indent sets the starting indent level of the writer, which it uses when
                        // breaking rendered tags onto new lines.
                        htmlWriter.Indent = 2;
                        htmlWriter.WriteLineNoTabs("<!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.0 Strict//EN\" \"http://www.w3.org/TR/xhtml1/DTD/xhtml1-strict.dtd\">");
                        htmlWriter.AddAttribute("xmlns", "http://www.w3.org/1999/xhtml");
                        htmlWriter.AddAttribute("xml:lang", "en-us");
                        // The html element opened here is closed by the RenderEndTag after
                        // WriteBody, so the header and all pages nest inside it.
                        htmlWriter.RenderBeginTag(HtmlTextWriterTag.Html);

                        // The title-size style classes get two points more than the body size;
                        // with HtmlFontSize 8, the "m" classes get 10pt and the other sized
                        // classes get 8pt.
                        WriteHeader(htmlWriter, doc, MainWindow.HtmlFontSize + 2, MainWindow.HtmlFontSize);
                        WriteBody(htmlWriter, doc, fullReport);

                        htmlWriter.RenderEndTag();

                        // rc is set only after the closing tag is rendered, so a failure anywhere
                        // in the header or pages leaves the result false.
                        rc = true;
                    }
                    catch (Exception)
                    {
                    }
                    finally
                    {
                        // Close flushes the buffered text to the file; the using block disposes
                        // the writer again afterwards.
                        htmlWriter.Close();
                    }
                }

            }
            catch (Exception)
            {
            }

            // The caller gets false both for a file that could not be opened and for a partly
            // written file.
            return rc;
        }


        /// <summary>
        /// Renders the head element with an inline style sheet, a UTF-8 content-type meta tag and
        /// the page title. Class names are two letters, an alignment letter (l, c, r) plus a role
        /// letter. Of these, WritePage uses bl, bc, br, mt, rh and lg, plus the data table and
        /// total row rules.
        /// </summary>
        internal static void WriteHeader(HtmlTextWriter htmlWriter, TrancolDocument doc, int fontSizeTitle, int fontSize)
        {
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Head);

            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Style);

            // In print media horizontal rules are hidden, so the on-screen separator between pages
            // does not print.
            htmlWriter.WriteLine("@media print");
            htmlWriter.WriteLine("{");
            htmlWriter.WriteLine("hr { display:none; }");
            htmlWriter.WriteLine("}");

            // Table-related rules come after the body rule; the data table background applies
            // through the "data" class WritePage puts on each data table.
            htmlWriter.WriteLine("body { font-family:verdana; font-size:8pt; }");
            htmlWriter.WriteLine("table.data{ background-color:#F0F8FF; }");
            htmlWriter.WriteLine("tr.total{ background-color:#E0E8FF; }");

            // Plain td cells, which WritePage uses for numbers, are right-aligned and non-wrapping
            // at the body font size.
            htmlWriter.WriteLine("td { text-align:right;  text-valign:top; white-space:nowrap; font-size:" + fontSize.ToString() + "pt; }");

            htmlWriter.WriteLine(".bc { text-align:center; text-valign:top; white-space:nowrap; font-weight:bold; font-size:" + fontSize.ToString() + "pt; }");
            htmlWriter.WriteLine(".br { text-align:right;  text-valign:top; white-space:nowrap; font-weight:bold; font-size:" + fontSize.ToString() + "pt; }");
            htmlWriter.WriteLine(".bl { text-align:left;   text-valign:top; white-space:nowrap; font-weight:bold; font-size:" + fontSize.ToString() + "pt; }");

            // The m classes use the larger title size passed from Write, unlike the other sized
            // classes that use fontSize.
            htmlWriter.WriteLine(".mc { text-align:center; text-valign:top; white-space:nowrap; font-weight:bold; font-size:" + fontSizeTitle.ToString() + "pt; }");
            htmlWriter.WriteLine(".mr { text-align:right;  text-valign:top; white-space:nowrap; font-weight:bold; font-size:" + fontSizeTitle.ToString() + "pt; }");
            htmlWriter.WriteLine(".ml { text-align:left;   text-valign:top; white-space:nowrap; font-weight:bold; font-size:" + fontSizeTitle.ToString() + "pt; }");
            htmlWriter.WriteLine(".mt { text-align:center; text-valign:top; white-space:nowrap; font-weight:bold; font-size:10pt; text-decoration:underline; }");

            htmlWriter.WriteLine(".lh { text-align:left;   text-valign:top; white-space:nowrap; font-weight:bold; font-size:" + fontSize.ToString() + "pt; background-color:#93BEE2; }");
            htmlWriter.WriteLine(".ch { text-align:center; text-valign:top; white-space:nowrap; font-weight:bold; font-size:" + fontSize.ToString() + "pt; background-color:#93BEE2; }");
            htmlWriter.WriteLine(".rh { text-align:right;  text-valign:top; white-space:nowrap; font-weight:bold; font-size:" + fontSize.ToString() + "pt; background-color:#93BEE2; }");

            htmlWriter.WriteLine(".lt { text-align:left;   text-valign:top; white-space:nowrap; font-size:" + fontSize.ToString() + "pt; }");
            htmlWriter.WriteLine(".ct { text-align:center; text-valign:top; white-space:nowrap; font-size:" + fontSize.ToString() + "pt; }");
            htmlWriter.WriteLine(".rt { text-align:right;  text-valign:top; white-space:nowrap; font-size:" + fontSize.ToString() + "pt; }");

            htmlWriter.WriteLine(".ls { text-align:left;   text-valign:top; white-space:nowrap; font-weight:bold; font-size:" + fontSize.ToString() + "pt; }");
            htmlWriter.WriteLine(".cs { text-align:center; text-valign:top; white-space:nowrap; font-weight:bold; font-size:" + fontSize.ToString() + "pt; }");
            htmlWriter.WriteLine(".rs { text-align:right;  text-valign:top; white-space:nowrap; font-weight:bold; font-size:" + fontSize.ToString() + "pt; }");

            htmlWriter.WriteLine(".lg { text-align:left;   text-valign:top; white-space:nowrap; font-weight:bold; font-size:" + fontSize.ToString() + "pt; }");
            htmlWriter.WriteLine(".cg { text-align:center; text-valign:top; white-space:nowrap; font-weight:bold; font-size:" + fontSize.ToString() + "pt; }");
            htmlWriter.WriteLine(".rg { text-align:right;  text-valign:top; white-space:nowrap; font-weight:bold; font-size:" + fontSize.ToString() + "pt; }");

            htmlWriter.WriteLine(".ln { text-align:left;   text-valign:top; white-space:nowrap; font-size:" + fontSize.ToString() + "pt; }");
            htmlWriter.WriteLine(".cn { text-align:center; text-valign:top; white-space:nowrap; font-size:" + fontSize.ToString() + "pt; }");
            htmlWriter.WriteLine(".rn { text-align:right;  text-valign:top; white-space:nowrap; font-size:" + fontSize.ToString() + "pt; }");

            // The "0" classes are blue bold and c1 is orange bold, at the body font size.
            htmlWriter.WriteLine(".l0 { text-align:left;   text-valign:top; white-space:nowrap; font-size:" + fontSize.ToString() + "pt; color:blue; font-weight:bold; }");
            htmlWriter.WriteLine(".c0 { text-align:center; text-valign:top; white-space:nowrap; font-size:" + fontSize.ToString() + "pt; color:blue; font-weight:bold; }");
            htmlWriter.WriteLine(".c1 { text-align:center; text-valign:top; white-space:nowrap; font-size:" + fontSize.ToString() + "pt; color:orange; font-weight:bold; }");
            htmlWriter.WriteLine(".r0 { text-align:right;  text-valign:top; white-space:nowrap; font-size:" + fontSize.ToString() + "pt; color:blue; font-weight:bold; }");

            // vtext is written as a multi-line rule for vertical text and carries no font size.
            htmlWriter.WriteLine(".vtext {");
            htmlWriter.WriteLine("writing-mode: tb-rl;");
            htmlWriter.WriteLine("filter: flipv fliph;");
            htmlWriter.WriteLine("width:10;");
            htmlWriter.WriteLine("}");

            htmlWriter.RenderEndTag();

            // The meta tag declares UTF-8; the file's actual encoding comes from the StreamWriter
            // created in Write.
            htmlWriter.AddAttribute("http-equiv", "Content-Type");
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Content, "text/html; charset=utf-8");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Meta);
            htmlWriter.RenderEndTag();

            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Title);
            htmlWriter.Write("PIMS Solution TRANCOL Report");
            htmlWriter.RenderEndTag();

            htmlWriter.RenderEndTag();
        }


        /// <summary>
        /// Splits rows and columns into page-sized blocks and renders one page for each block, in
        /// column-set-major order. Each page shows at most MainWindow.HtmlRows rows and
        /// MainWindow.HtmlColumns - 2 data columns, because the row name and Cost take two of the
        /// HtmlColumns cells.
        /// </summary>
        internal static void WriteBody(HtmlTextWriter htmlWriter, TrancolDocument doc, bool fullReport)
        {
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Body);

            int totalColumnSets = 1;
            // fullReport chooses between the complete column collection and the Columns collection
            // of doc.Results.
            ObservableCollection<DataColumn> sourceColumns = fullReport ? doc.Results.AllColumns : doc.Results.Columns;
            // With HtmlSort on, columns are ordered by Name with the default string comparer;
            // otherwise the collection order is kept.
            List<DataColumn> columns = MainWindow.HtmlSort ? sourceColumns.OrderBy(c => c.Name).ToList() : sourceColumns.ToList();
            // For 25 columns and HtmlColumns = 10, eight data columns fit per page: (24 / 8) + 1 =
            // 4 sets, covering 0–7, 8–15, 16–23 and 24. With no columns, integer division gives
            // (-1 / 8) + 1 = 1 set.
            if (sourceColumns != null)
                totalColumnSets = ((sourceColumns.Count - 1) / (MainWindow.HtmlColumns - 2)) + 1;

            // Rows follow the same fullReport choice as the columns above.
            ObservableCollection<DataRow> sourceRows = fullReport ? doc.Results.AllRows : doc.Results.Rows;

            List<DataRow> rows;
            // The sorted order keeps the first three source rows at the top by position and sorts
            // only the rest, by Name.
            if (MainWindow.HtmlSort == true)
            {
                rows = new List<DataRow>();
                rows.Add(sourceRows[0]);  // DJ
                rows.Add(sourceRows[1]);  // OBJFN
                rows.Add(sourceRows[2]);  // Cost
                // The three names are dropped from the sorted remainder so those rows are not
                // listed twice after the fixed top three.
                rows.AddRange((sourceRows.Where(r => r.Name != "DJ" && r.Name != "OBJFN" && r.Name != "Cost")).OrderBy(r => r.Name));
            }
            else
            {
                rows = sourceRows.ToList();
            }

            int totalRowSets = 1;
            // With 95 rows and HtmlRows = 40: (94 / 40) + 1 = 3 row sets of 40, 40 and 15 rows.
            // With no rows the result is one set, giving pages with only the header row.
            if (sourceRows != null)
                totalRowSets = ((rows.Count - 1) / MainWindow.HtmlRows) + 1;

            int page = 1;

            // Column sets form the outer loop, so all row sets for one column set print before the
            // next column set starts. The page number is columnSet * totalRowSets + rowSet + 1. The
            // page_N anchors and the Next/Previous links depend on this numbering.
            for (int columnSet = 0; columnSet < totalColumnSets; columnSet++)
            {
                for (int rowSet = 0; rowSet < totalRowSets; rowSet++)
                {
                    List<DataRow> pageRows = new List<DataRow>();

                    // This takes the slice [rowSet * HtmlRows, (rowSet + 1) * HtmlRows). The loop
                    // stops early on the last, shorter set.
                    for (int i = rowSet * MainWindow.HtmlRows; i < (rowSet + 1) * MainWindow.HtmlRows; i++)
                    {
                        if (i >= rows.Count)
                            break;

                        pageRows.Add(rows[i]);
                    }

                    // page is incremented after each call. With three row sets, columnSet 1 and
                    // rowSet 2 gives page 6, which is the page_6 anchor.
                    WritePage(htmlWriter, doc, page++, columnSet, columns, pageRows);
                }
            }

            // The body element closes after the last page, and Write then closes the html element.
            htmlWriter.RenderEndTag();  // Body
        }


        /// <summary>
        /// Renders one page: a page-breaking div holding an anchor, a layout table with report
        /// info, navigation links and a page number, and then the data table. columnSet chooses
        /// which slice of columns to show, and the slice is recomputed here from
        /// MainWindow.HtmlColumns. So it must match the set count computed in WriteBody.
        /// </summary>
        internal static void WritePage(HtmlTextWriter htmlWriter, TrancolDocument doc, int pageNumber, int columnSet, List<DataColumn> columns, List<DataRow> rows)
        {
            // The CSS page break before each div starts every page, the first one included, on a
            // new printed sheet.
            htmlWriter.AddStyleAttribute("page-break-before", "always");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);

            // Named anchor page_N gives the Next, Previous and Back to Top links on other pages a
            // target.
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Name, String.Format("page_{0}", pageNumber));
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
            htmlWriter.RenderEndTag();

            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Hr);
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Width, "100%");
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Border, "0");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Table); // Layout HTML. 
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Tr);

            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "bl");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Td);
            htmlWriter.Write(doc.OriginalReportTimeString);
            htmlWriter.WriteBreak();
            // productVersion stays empty if no file-version attribute is found, so the line then
            // reads "PIMS " with nothing after it.
            String productVersion = "";
            // GetCallingAssembly returns the assembly of the method that called WritePage, and its
            // AssemblyFileVersionAttribute supplies the version text.
            Object[] attributes = Assembly.GetCallingAssembly().GetCustomAttributes(typeof(AssemblyFileVersionAttribute), false);
            if (attributes.Length > 0)
            {
                AssemblyFileVersionAttribute version = attributes[0] as AssemblyFileVersionAttribute;
                productVersion = version.Version;
            }

            // Left layout cell holds the report time, version, model name and case description,
            // separated by line breaks.
            htmlWriter.Write(String.Format("PIMS {0}", productVersion));
            htmlWriter.WriteBreak();
            htmlWriter.Write(String.Format("Model Name: {0}", doc.ModelName));
            htmlWriter.WriteBreak();
            htmlWriter.Write(String.Format("Case: {0}", doc.CaseDescription));
            htmlWriter.RenderEndTag();

            // The centred title cell ends with two breaks to keep its height close to the left
            // cell.
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "bc");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Td);
            htmlWriter.Write("PIMS Solution TRANCOL Report");
            htmlWriter.WriteBreak();
            htmlWriter.WriteBreak();
            htmlWriter.RenderEndTag();

            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "br");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Td);
            htmlWriter.RenderBeginTag("custom");
            htmlWriter.Write(String.Format("Page {0}", pageNumber));
            htmlWriter.RenderEndTag();
            htmlWriter.WriteBreak();
            // The Next link targets pageNumber + 1 on every page, including the last.
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Href, String.Format("#page_{0}", pageNumber + 1));
            htmlWriter.RenderBeginTag("a");
            htmlWriter.Write("Next Page");
            htmlWriter.RenderEndTag();
            htmlWriter.WriteBreak();
            // On page 1 no href is added, so "Previous Page" renders as an anchor without a link
            // target.
            if (pageNumber != 1)
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Href, String.Format("#page_{0}", pageNumber - 1));
            htmlWriter.RenderBeginTag("a");
            htmlWriter.Write("Previous Page");
            htmlWriter.RenderEndTag();
            htmlWriter.WriteBreak();
            // Back to Top targets the first page's anchor, which WriteBody always produces because
            // it renders at least one page.
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Href, "#page_1");
            htmlWriter.RenderBeginTag("a");
            htmlWriter.Write("Back to Top");
            htmlWriter.RenderEndTag();
            htmlWriter.WriteBreak();
            htmlWriter.RenderEndTag();

            htmlWriter.RenderEndTag();  // Layout TR.
            htmlWriter.RenderEndTag();  // Layout Table.
            
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "mt");
            htmlWriter.RenderBeginTag("p");
            htmlWriter.RenderEndTag();

            // Data table attributes are added before RenderBeginTag because HtmlTextWriter
            // attaches pending attributes to the next tag it opens.
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "data");
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Align, "center");
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Border, "1");
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Bordercolor, "white");
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Cellpadding, "1");
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Cellspacing, "1");
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Width, "100%");
            htmlWriter.RenderBeginTag("table"); // Data Table.

            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Tr);

            // The header row starts with a blank cell above the row names and a Cost heading,
            // matching the two fixed cells at the start of each data row.
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "rh");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Td);
            htmlWriter.Write("&nbsp;");
            htmlWriter.RenderEndTag();

            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "rh");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Td);
            htmlWriter.Write("Cost");
            htmlWriter.RenderEndTag();

            // Column slice for this set: with HtmlColumns = 10 and columnSet 2 this is indices 16
            // to 23, stopping early at the end of the list.
            for (int c = columnSet * (MainWindow.HtmlColumns - 2); c < (columnSet + 1) * (MainWindow.HtmlColumns - 2); c++)
            {
                if (c >= columns.Count)
                    break;

                DataColumn column = columns[c];

                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "rh");
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Td);
                htmlWriter.Write(column.Name);
                htmlWriter.RenderEndTag();
            }
            htmlWriter.RenderEndTag();  // Table.R

            // Each row gets a bold name cell, a Cost cell and one cell per column in the same
            // slice as the header, so cells line up with their headings.
            foreach (DataRow row in rows)
            {
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Tr);

                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "lg");
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Td);
                htmlWriter.Write(row.Name);
                htmlWriter.RenderEndTag();

                // A null Cost gives a non-breaking space so the cell keeps its borders instead of
                // collapsing.
                if (row.Cost != null)
                {
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Td);

                    string formatted = "";
                    // Formatting uses the current culture. G8 keeps eight significant digits
                    // (1234.56789012 becomes 1234.5679); N4 adds group separators and four
                    // decimals (1234.5 becomes 1,234.5000 in en-US). Any other DisplayFormat value
                    // leaves the cell text empty.
                    switch (TrancolDocument.DisplayFormat)
                    {
                        case TrancolDocument.DisplayFormatType.G8: formatted = String.Format("{0:G8}", row.Cost.Value); break;
                        case TrancolDocument.DisplayFormatType.N4: formatted = String.Format("{0:N4}", row.Cost.Value); break;
                        case TrancolDocument.DisplayFormatType.N6: formatted = String.Format("{0:N6}", row.Cost.Value); break;
                        case TrancolDocument.DisplayFormatType.N8: formatted = String.Format("{0:N8}", row.Cost.Value); break;
                    }
                    htmlWriter.Write(formatted);

                    htmlWriter.RenderEndTag();
                }
                else
                {
                    // HtmlTextWriter.Write does not encode, so the entity reaches the file as
                    // written.
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Td);
                    htmlWriter.Write("&nbsp;");
                    htmlWriter.RenderEndTag();
                }

                // This slice repeats the header loop's bounds, so a change to one loop must be
                // made in the other too or the columns will misalign.
                for (int c = columnSet * (MainWindow.HtmlColumns - 2); c < (columnSet + 1) * (MainWindow.HtmlColumns - 2); c++)
                {
                    if (c >= columns.Count)
                        break;

                    DataColumn column = columns[c];

                    // The row is looked up by column name; a null result is written as an empty
                    // cell, as for Cost.
                    double? val = row[column.Name];
                    if (val != null)
                    {
                        htmlWriter.RenderBeginTag(HtmlTextWriterTag.Td);

                        string formatted = "";
                        switch (TrancolDocument.DisplayFormat)
                        {
                            case TrancolDocument.DisplayFormatType.G8: formatted = String.Format("{0:G8}", val.Value); break;
                            case TrancolDocument.DisplayFormatType.N4: formatted = String.Format("{0:N4}", val.Value); break;
                            case TrancolDocument.DisplayFormatType.N6: formatted = String.Format("{0:N6}", val.Value); break;
                            case TrancolDocument.DisplayFormatType.N8: formatted = String.Format("{0:N8}", val.Value); break;
                        }
                        htmlWriter.Write(formatted);

                        htmlWriter.RenderEndTag();
                    }
                    else
                    {
                        htmlWriter.RenderBeginTag(HtmlTextWriterTag.Td);
                        htmlWriter.Write("&nbsp;");
                        htmlWriter.RenderEndTag();
                    }
                }

                htmlWriter.RenderEndTag();  // Table.R
            }

            // Closes the data table, then the tags opened for the rule and the page div, in
            // reverse of the order they were opened.
            htmlWriter.RenderEndTag();  // Table.
            htmlWriter.RenderEndTag();  // Hr.
            htmlWriter.RenderEndTag();  // Div.
        }
    }
}

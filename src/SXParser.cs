/*
 * Reads an XML file and fills a copy of an Excel template with its attribute values, then writes
 * the result to the requested output path. Main checks the arguments and hands both paths to
 * ParseURL. ParseURL streams the XML, builds a table of each element's attributes and passes it to
 * StartElement together with a running item count and the worksheet. StartElement writes those
 * values into fixed cells. The workbook is saved in a fresh temp folder, copied over the output
 * path, and the temp folder is then removed.
 */
using System;
using System.Collections;
using System.Xml;
using System.IO;

using System.Xml.XPath;
using OfficeOpenXml;
using OfficeOpenXml.Style;

namespace CSParser
{
    class SXParser
    {
        [STAThread]
        static void Main(string[] args)
        {

            // With fewer than two arguments only the usage text is printed and nothing is read or
            // written; any arguments past the second are ignored.
            if (args.Length < 2)
            {
                System.Console.WriteLine("Usage: csparser <XML input file fullpath> <XLSX output file fullpath>");
            }
            else
            {
                SXParser s = new SXParser();

                s.ParseURL(args[0], args[1]);
            }
        }



        /// \fn void parseURL(string strInputFilePath, string strOutputFilePath)
        /// \brief Given an input path of xml file and an output path of xlsx file, parses it then creates the xlsx.
        /// \param strInputFilePath Input xml path.
        /// \param strOutputFilePath Output xlsx path.
        /// \return Void.
        private void ParseURL(string strInputFilePath, string strOutputFilePath)
        {
            try
            {
                // Temporary directory and file.
                string strOutputFileTempDirectory = Directory.CreateTempSubdirectory("csparser").FullName + @"/";
                // The temp file has the same name as the output file, inside a new temp folder of
                // its own.
                string strOutputFileTempPath = strOutputFileTempDirectory + Path.GetFileName(strOutputFilePath);

                // Template.
                FileInfo fiTemplateFile = new FileInfo(System.IO.Directory.GetCurrentDirectory() + @"/Templates/Template.xlsx");

                // Temporary file.
                FileInfo fiTempFile = new FileInfo(strOutputFileTempPath);
                // A file already at the temp path is deleted so the package builds a fresh one
                // instead of reusing it.
                if (fiTempFile.Exists)
                {
                    fiTempFile.Delete();
                    fiTempFile = new FileInfo(strOutputFileTempPath);
                }


                // Xml reader.
                XmlTextReader xtrReader = new XmlTextReader(strInputFilePath);
                // With no resolver, the reader does not fetch external resources such as DTDs that
                // the input names.
                xtrReader.XmlResolver = null;


                // The package opens on the temp path and starts from the template's content, so
                // the template file itself is left unchanged.
                using (ExcelPackage excelFile = new ExcelPackage(fiTempFile, fiTemplateFile))
                {
                    excelFile.DebugMode = false;

                    // Every value goes to the worksheet at index 1 of the template.
                    ExcelWorksheet worksheet = excelFile.Workbook.Worksheets[1];

                    try
                    {
                        // Counts the item elements read so far. It is passed to StartElement
                        // before it is incremented, so the first item goes to row 11, the second
                        // to row 12, and so on.
                        int iItem = 0;

                        while (xtrReader.Read())
                        {
                            switch (xtrReader.NodeType)
                            {
                                // Only start tags are handled, so values come from attributes
                                // alone; text content and end tags are skipped.
                                case XmlNodeType.Element:

                                    Hashtable attrs = new Hashtable();
                                    string namespaceURI = xtrReader.NamespaceURI;
                                    string localName = xtrReader.Name;
                                    if (xtrReader.HasAttributes)
                                    {
                                        for (int i = 0; i < xtrReader.AttributeCount; i++)
                                        {
                                            // Moving onto an attribute leaves the reader on it,
                                            // but the next Read still goes on to the following
                                            // node.
                                            xtrReader.MoveToAttribute(i);
                                            attrs.Add(xtrReader.Name, xtrReader.Value);
                                        }
                                    }
                                    // And call the method
                                    StartElement(namespaceURI, localName, localName, attrs, iItem, worksheet);

                                    if (string.Compare("item", localName, true) == 0)
                                        ++iItem;
                                    break;
                            }
                        }

                        // The total cell at row 8, column 6 sums column 6 from row 11 to row 11
                        // plus the item count. For example, three items give the range F11:F14.
                        worksheet.Cell(8, 6).Formula = string.Format("SUM({0}:{1})", worksheet.Cell(11, 6).CellAddress, worksheet.Cell(11 + iItem, 6).CellAddress);
                    }
                    catch (XmlException xmlException)
                    {
                        // After a parse error the message is printed and the work still goes on.
                        // Whatever cells were filled before the error are saved and copied, but
                        // the total formula is not written.
                        System.Console.WriteLine("ERROR: " + xmlException.Message);
                    }
                    xtrReader.Close();

                    // Save excel file.
                    excelFile.Save();
                    excelFile.Dispose();

                    // Finish, copy output to desired output directory and delete all temp stuff.
                    System.IO.File.Copy(strOutputFileTempPath, strOutputFilePath, true);
                    // The temp folder was made new for this run, so removing it recursively touches
                    // no other file.
                    System.IO.Directory.Delete(Path.GetDirectoryName(strOutputFileTempPath), true);
                }
            }
            catch (DirectoryNotFoundException e)
            {
                // Only missing-directory and missing-file errors are caught here; any other
                // exception leaves the method.
                System.Console.WriteLine("ERROR: " + e.Message);
            }
            catch (FileNotFoundException e)
            {
                System.Console.WriteLine("ERROR: " + e.Message);
            }
        }




        /// <summary>
        /// Dispatches on the element name, ignoring case. Each known attribute key goes to one
        /// fixed cell, and attributes with other keys are dropped.
        /// </summary>
        public void StartElement(string namespaceURI, string sName, string qName, Hashtable attrs, int iItem, ExcelWorksheet worksheet)
        {
            IDictionaryEnumerator enumerator = attrs.GetEnumerator();

            // The cliente attributes fill column 3, rows 3 to 6.
            if (string.Compare("cliente", qName, true) == 0)
            {
                while (enumerator.MoveNext())
                {
                    if (string.Compare("nome", enumerator.Key.ToString(), true) == 0)
                    {
                        worksheet.Cell(3, 3).Value = enumerator.Value.ToString();
                    }
                    else if (string.Compare("cpfcnpj", enumerator.Key.ToString(), true) == 0)
                    {
                        worksheet.Cell(4, 3).Value = enumerator.Value.ToString();
                    }
                    else if (string.Compare("telefone", enumerator.Key.ToString(), true) == 0)
                    {
                        worksheet.Cell(5, 3).Value = enumerator.Value.ToString();
                    }
                    else if (string.Compare("endereco", enumerator.Key.ToString(), true) == 0)
                    {
                        worksheet.Cell(6, 3).Value = enumerator.Value.ToString();
                    }
                }
            }
            else if (string.Compare("item", qName, true) == 0)
            {
                // Item attributes fill columns 2 to 5 of row 11 + iItem.
                while (enumerator.MoveNext())
                {
                    if (string.Compare("codigo", enumerator.Key.ToString(), true) == 0)
                    {
                        worksheet.Cell(11 + iItem, 2).Value = enumerator.Value.ToString();
                    }
                    else if (string.Compare("descricao", enumerator.Key.ToString(), true) == 0)
                    {
                        worksheet.Cell(11 + iItem, 3).Value = enumerator.Value.ToString();
                    }
                    else if (string.Compare("quantidade", enumerator.Key.ToString(), true) == 0)
                    {
                        worksheet.Cell(11 + iItem, 4).Value = enumerator.Value.ToString();
                    }
                    else if (string.Compare("unitario", enumerator.Key.ToString(), true) == 0)
                    {
                        worksheet.Cell(11 + iItem, 5).Value = enumerator.Value.ToString();
                    }
                }
                // This row's total is written even when the item has none of the expected
                // attributes. It multiplies the cells in columns 4 and 5; for iItem 0 that is row
                // 11.
                worksheet.Cell(11 + iItem, 6).Formula = string.Format("PRODUCT({0},{1})", worksheet.Cell(11 + iItem, 4).CellAddress, worksheet.Cell(11 + iItem, 5).CellAddress);
            }
            else if (string.Compare("datas", qName, true) == 0)
            {
                // The datas attributes fill column 5: emissao goes to row 3 and entrega to row 5.
                while (enumerator.MoveNext())
                {
                    if (string.Compare("emissao", enumerator.Key.ToString(), true) == 0)
                    {
                        worksheet.Cell(3, 5).Value = enumerator.Value.ToString();
                    }
                    else if (string.Compare("entrega", enumerator.Key.ToString(), true) == 0)
                    {
                        worksheet.Cell(5, 5).Value = enumerator.Value.ToString();
                    }
                }
            }
            else if (string.Compare("vendedor", qName, true) == 0)
            {
                // The key nome is matched here too, but under vendedor it goes to row 8, column 3,
                // not to the cliente cell at row 3.
                while (enumerator.MoveNext())
                {
                    if (string.Compare("nome", enumerator.Key.ToString(), true) == 0)
                    {
                        worksheet.Cell(8, 3).Value = enumerator.Value.ToString();
                    }
                }
            }
        }
    }

}

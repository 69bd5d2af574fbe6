/*
 * Loads a product list and a block of sample text from UTF-8 streams. ReadProductListStream
 * appends one product per valid pipe-separated line and then sorts the whole list by product name.
 * ReadSampleStream keeps the full text in SampleData. Both dispose their StreamReader, which also
 * closes the stream passed in.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using torsaTix.SolraRio;
using torsaTix.Model.Solrario;

namespace torsaTix.SolraRio
{
    public class SolraRioPlus
    {
        public List<BrareLiaProduct> ProductList;

        public SolraRioPlus()
        {
            ProductList = new List<BrareLiaProduct>();
        }

        public int ProductCount
        {
            get => ProductList.Count;
        }
        

        public string SampleData { get; set; }

        /// <summary>
        /// 从记事本文档中读取产品列表
        /// </summary>
        public void ReadProductListStream(Stream memoryStream)
        {
            using (var textRader = new StreamReader(memoryStream, Encoding.UTF8))
            {
                string line;
                while ((line = textRader.ReadLine()) != null)
                {
                    // Field 0 is ignored, and fields 1 to 4 give the name, factor and two numbers;
                    // e.g. "x|Acid|1.5|2|3" adds Acid with factor 1.5.
                    var p = line.Split('|');
                    try
                    {
                        // Lines with fewer than five fields or over-long fields are skipped, with
                        // lengths checked before trimming. A field that is not a number throws
                        // FormatException, which drops only that line.
                        if (p.Length >= 5 && p[1].Length <= BrareLiaProduct.ProductMaxLength && 
                            p[3].Length <= BrareLiaProduct.RawMaterialNameMaxLength)
                        {
                            var l = new BrareLiaProduct()
                            {
                                Product = p[1].Trim(),
                                Factor = float.Parse(p[2].Trim()),
                                P1 = float.Parse(p[3].Trim()),
                                P2 = float.Parse(p[4].Trim())
                            };
                            ProductList.Add(l);
                        }
                    }
                    catch (FormatException)
                    {
                    }
                }

                // The sort covers all products, including any added by earlier calls, and orders
                // them by culture-sensitive string comparison.
                ProductList.Sort((l1, l2) => 
                { return string.Compare(l1.Product, l2.Product); });
            }
        }

        /// <summary>
        /// 从记事本文档中读取样品数据
        /// </summary>
        public void ReadSampleStream(MemoryStream memoryStream)
        {
            using (var textRader = new StreamReader(memoryStream, Encoding.UTF8))
            {
                SampleData =  textRader.ReadToEnd();
                memoryStream.Position = 0;
            }
        }

    }
}

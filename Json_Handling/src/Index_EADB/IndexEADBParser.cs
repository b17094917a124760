/*
 * Loads a JSON index of products into the plain IndexEadb model. It can then print one line per
 * startup entry for the products whose development status lies in a given range. Both methods
 * report through integer codes and an exception message instead of throwing.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;

namespace Json_Handling.Index_EADB
{
    public class IndexEadbParser
    {

        public IndexEadbParser() { }

        /// <summary>
        /// Returns 1 if reading or parsing throws, leaving the empty object created first;
        /// otherwise returns 0 with the deserializer's result, which may be null.
        /// </summary>
        public int ReadEADBIndexFile(string filename, out Json_Handling.Index_EADB.IndexEadb? index_eadb_object, out string msg)
        {
            msg = "";
            index_eadb_object = new IndexEadb();
            try
            {
                string fileContent = System.IO.File.ReadAllText(filename);

                JsonSerializerSettings settings = new JsonSerializerSettings();
                settings.PreserveReferencesHandling = PreserveReferencesHandling.Objects;
                settings.MetadataPropertyHandling = MetadataPropertyHandling.Ignore;

                index_eadb_object = JsonConvert.DeserializeObject<Json_Handling.Index_EADB.IndexEadb>(fileContent, settings);

            }
            catch (Exception ex)
            {
                msg = "Exception occured: " + ex.Message;
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// For debugging purposes. Prints all possible AP modules generated from AP device themes from index.eadb
        /// Should be present in the eadb folder (if from PI.AP repository).
        /// </summary>
        public int PrintAPModules(IndexEadb index_eadb, DevelopmentStates minimal_dev_status, DevelopmentStates maximal_dev_status, out string msg)
        {
            msg = String.Empty;
            if(index_eadb != null)
            {
                try
                {
                    // A null ProductList or StartupApdds throws inside the try and is reported as
                    // code 5.
                    Productlist[] productListArray = index_eadb.Index.ProductList;
                    foreach (Productlist productList in productListArray)
                    {
                        // The range is inclusive on the enum's integer values. Example: if the
                        // bounds cast to 1 and 3, a product with status 2 is printed and one with
                        // 4 is skipped; bounds given in reverse print nothing and still return 0.
                        if ((productList.DevelopmentStatus >= (int)minimal_dev_status) &&
                            (productList.DevelopmentStatus <= (int)maximal_dev_status))
                        {
                            foreach (Startupapdd apdd in productList.StartupApdds)
                            {
                                // Each line is the module code, then the product name, each
                                // followed by a semicolon.
                                Console.WriteLine($"{apdd.ModuleCode};{productList.ProductName};");

                            }
                        }
                    }
                }
                catch(Exception ex)
                {
                    msg = "Exception occured: " + ex.Message;
                    return 5;
                }
                
            }
            else
            {
                // Code 2 for a null index, with msg left empty.
                return 2;
            }
            return 0;
        }
    }
}

/*
 * A plain record naming a procedure, together with the dllFile, className and outputFolder strings
 * stored with it.
 */
using System.Dynamic;


namespace Library
{
    public class tblProcedure
    {
        public int Id { get; set; }
        public string procedureName { get; set; }
        public string dllFile { get; set; }
        public string className { get; set; }
        public string outputFolder { get; set; }
    }
}

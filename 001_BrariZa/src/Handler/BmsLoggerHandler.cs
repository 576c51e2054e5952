/*
 * Defines a handler class whose ExportLog method takes a file path.
 */
namespace BrariZa.Handler
{
    public class BmsLoggerHandler
    {
        public void ExportLog(string file) { 
            
        }
    }
}

/*
 * Defines event arguments carrying a status code, a message and a dictionary of named attributes.
 */
using System;
using System.Collections.Generic;

namespace BrariZa.Handler
{
    public class HandlerEventArgs:EventArgs
    {
        public int Status { get; set; }
        public String Message { get; set; }

        public IDictionary<string,object> Attributes { get; set; }
    }
}

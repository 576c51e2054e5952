/*
 * Response envelope with a status string, a message and a free-form attribute map keyed by string.
 */
using System;
using System.Collections.Generic;

namespace BrariZa.Model
{
    public class ResponseResult
    {
        public String Status { get; set; }
        public String Message { get; set; }
        public IDictionary<String, Object> Attributes { get; set; }
    }
}

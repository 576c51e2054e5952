/*
 * Event data that each API class fills in and passes to the subscribers of its ApiResult event.
 */
using System;

namespace BrariZa.Api
{
    public class ApiEventArgs:EventArgs
    {
        public int Status { get; set; }
        public object Result { get; set; }
        public string Tag { get; set; }
        public string Message { get; set; }
    }
}

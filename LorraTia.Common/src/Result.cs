/*
 * Plain data holders for a test step's outcome and an error message, each wrapped under a single
 * field by ResultWrapper and ReturnObj; every value, times included, is kept as a string.
 */
using System;

namespace LorraTia.Common {
    using System;

    public class Result {

        public String run_id { get; set; }
        public String test_name { get; set; }
        public String step_name { get; set; }
        public String step_iteration { get; set; }
        public String start_time { get; set; }
        public String end_time { get; set; }
        public String step_status { get; set; }
        public String error_message { get; set; }

    }

    public class ResultWrapper {
        public Result result;
    }



    public class log
    {
         public String error_message { get; set; }
    }

    public class ReturnObj
    {
        public log log;
    }

}

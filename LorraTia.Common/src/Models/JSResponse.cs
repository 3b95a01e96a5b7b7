using System;
using System.Collections.Generic;

namespace LorraTia.Common.Models
{
  public class JSResponse<T>
  {
    /// <summary>
    /// success starts false, so a handler must set it explicitly. error starts as an empty
    /// dictionary rather than null.
    /// </summary>
    public JSResponse()
    {
      error = new Dictionary<string, List<string>>();
      success = false;
    }

    /// <summary>
    /// Pass the model to the view.
    /// </summary>
    public T model { get; set; }
    /// <summary>
    /// Determines whether the operation succeeded or not.
    /// </summary>
    public Boolean success { get; set; }

    /// <summary>
    /// Pass any errors. The key needs to be the input field that failed validation and the list of strings is this set of errors mapped to that key.
    /// i.e.) JSResponse.error["LastName"].Add("Last name is required")
    /// </summary>
    public Dictionary<string, List<string>> error { get; set; }

    /// <summary>
    /// Populate properly if using a paged query
    /// </summary>
    public Paging paging { get; set; }
  }
}

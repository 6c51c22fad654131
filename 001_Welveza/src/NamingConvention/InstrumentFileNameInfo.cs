/*
 * Holds the parts parsed from one instrument file name: date, user, project and any further custom
 * fields, which stay null when the name has none.
 */
using System;
using System.Collections.Generic;

namespace Welveza.NamingConvention;

public class InstrumentFileNameInfo
{
    public InstrumentFileNameInfo(DateTime date, string user, string project, List<string> customFieldList = null)
    {
        Date = date;
        User = user;
        Project = project;
        CustomFieldList = customFieldList;
    }

    public DateTime Date { get; set; }
    public string User { get; set; }
    public string Project { get; set; }
    public List<string> CustomFieldList { get; set; }
}

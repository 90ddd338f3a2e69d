/*
 * A static DataSet slot, dsAudit, shared by all code in the application.
 */
using System;
using System.Data;

public class GlobalValues
{
    public static DataSet dsAudit;
}

/*
 * Read-only description of one page: record count, index bounds and date span.
 */
using System;

namespace Quest.LogReader.SqlServer.PL
{
	public interface ILRPage
	{
		int  RecordCount   {get;}
		long StartIndex    {get;}
		long FirstIndex    {get;}
		long LastIndex     {get;}
		System.DateTime FirstDate {get;}
		System.DateTime LastDate  {get;}
	}
}

/*
 * Contract for a filter over values of T bounded by a date range.
 */
using System;

namespace Quest.LogReader.SqlServer.PL
{
	public interface ILRFilterT<T>
	{
		System.DateTime DateBeg  {get;}
		System.DateTime DateEnd  {get;}
		bool IsClear {get;}
		void Clear();
		bool IsInFilter(T value);
		string GetInfo();
	}
}

using System;

namespace Quest.LogReader.SqlServer.UI.Components.SyntaxEditor
{
	#region interface ICNSOffsetBlock_States
	//
	// состояние, к-рое приобретает блок
	//
	[Flags]
	public enum ICNSOffsetBlock_States :
		uint
	{
		/// <summary>
		/// uint flags meant to be combined. 0x10 is unassigned.
		/// </summary>
		None		= 0x00000000,	// ничего!
		//
		// в любом случае, идентификаторы, совпадающие у обоих меньше, чем последующие
		//
		Equal		= 0x00000001,	// блоки на однотипных местах идентичны
		Modified	= 0x00000002,	// блоки на однотипных местах изменены
		//
		Different	= 0x00000004,	// блоки на однотипных местах отличаются
		//
		Ignored		= 0x00000008,	// блоки на однотипных местах не совпадают, если есть свойство Label,
		//					, то Equal, Modified и Different не принимается в расчет
		//
		OffsetBlock	= 0x00000020,	// простой возвратный интервал, не более того
		/// <summary>
		/// Region, StartOffset and StopOffset are separate bits, so one block can carry more than
		/// one of them.
		/// </summary>
		Region      = 0x00000040,   // регион c режимом ожидания
		StartOffset = 0x00000080,   // начало региона c режимом ожидания
		StopOffset  = 0x00000100,   // конец региона c режимом ожидания
	}
	#endregion // interface ICNSOffsetBlock_States
	#region interface ICNSOffsetBlock
	/// <summary>
	/// Offsets are read through methods rather than properties. Equeal is the member's name as it
	/// stands.
	/// </summary>
	public interface ICNSOffsetBlock :
		ICNSNamedObject
	{
		//
		// объект-владелец
		//
		ICNSOffsetBlocks Owner {get;}
		//
		// содержит внутри себя смещения corr
		//
		ICNSOffsetBlock_States States {get; set;}
		//
		// начальное смещение интервала
		//
		int GetStartOffset();
		//
		// конечное смещение интервала
		//
		int GetEndOffset();
		//
		// intervals are equal, типа, как код совпали, а то что в нем, не важно
		//
		bool Equeal {get;}
		//
		// блок изменен по сравнению со слайвом (какой угодно в этом случае)
		//
		bool Modified {get;}
		//
		// блоки сильно отличаются друг от друга
		//
		bool Different {get;}
		//
		// родительский блок
		//
		ICNSOffsetBlock Parent {get; set;}
		//
		// метка, если она есть, то это вспомогательный возвратный интервал, к-рый должен
		// сопоставляться с интервалами, к-рые все имеют метки
		//
		string Label {get;set;}
	}
	#endregion // interface ICNSOffsetBlock
}

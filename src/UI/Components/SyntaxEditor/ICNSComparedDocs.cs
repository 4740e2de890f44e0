namespace Quest.LogReader.SqlServer.UI.Components.SyntaxEditor
{
	#region interface ICNSComparedDocs
	//
	// интерфейс, к-рый реализ. контейнер для 2-х документов на сравнение
	//
	public interface ICNSComparedDocs : IComparedDocsSE
	{
		//
		// добавить новые блоки в обоих тек.-х документах, если те не имеют смещений для имени
		// блоков sName
		//
		bool AppendBlocks(
			ref string          sText1,
			ref string          sText2,
			string				sName,	  // имя блоков, к-рые добавляются
			//
			ICNSOffsetBlock_States	ioffsetblocks_States1, // состояние долж. отличаться хотя бы у двух
			ICNSOffsetBlock_States	ioffsetblocks_States2, // состояние долж. отличаться хотя бы у двух
			ICNSOffsetBlock		ioffsetblockParent1, // ссылка на род. блок или null
			ICNSOffsetBlock		ioffsetblockParent2, // ссылка на род. блок или null
			string				sLabel1,	// метка
			string				sLabel2,	// метка
			out ICNSOffsetBlock	ioffsetblock1,// ссылка на новый блок 
			out ICNSOffsetBlock	ioffsetblock2 // ссылка на новый блок
			);
		//
		// добавить новые блоки в обоих тек.-х документах, если те не имеют смещений для имени
		// блоков sName
		//
		bool AppendBlocks(
			ref string          sText1,
			ref string          sText2,
			string				sName,	  // имя блоков, к-рые добавляются
			//
			ICNSOffsetBlock_States	ioffsetblocks_States1, // состояние долж. отличаться хотя бы у двух
			ICNSOffsetBlock_States	ioffsetblocks_States2, // состояние долж. отличаться хотя бы у двух
			ICNSOffsetBlock		ioffsetblockParent1, // ссылка на род. блок или null
			ICNSOffsetBlock		ioffsetblockParent2, // ссылка на род. блок или null
			out ICNSOffsetBlock	ioffsetblock1,// ссылка на новый блок 
			out ICNSOffsetBlock	ioffsetblock2 // ссылка на новый блок
			);
		//
		// добавить новые блоки в обоих тек.-х документах, если те не имеют смещений для имени
		// блоков sName
		//
		bool AppendBlocks(
			ref string			sText1,
			ref string			sText2,
			string				sName,	  // имя блоков, к-рые добавляются
			//
			ICNSOffsetBlock_States	ioffsetblocks_States1, // состояние долж. отличаться хотя бы у двух
			ICNSOffsetBlock_States	ioffsetblocks_States2, // состояние долж. отличаться хотя бы у двух
			string				sLabel
			);
		//
		// добавить новый блок в первый тек.-й документ, если тот не имеют смещений для имени блоков sName
		//
		ICNSOffsetBlock AppendBlockFirst(
			ref string			sText,
			string				sName,	  // имя блока, к-рый добавляют
			//
			ICNSOffsetBlock_States	ioffsetblocks_States,// состояние для блока
			ICNSOffsetBlock		ioffsetblockParent,	// ссылка на род. блок или null
			string				sLabel		// метка
			);
		//
		// добавить новый блок в 2-й тек.-й документ, если тот не имеют смещений для имени блоков sName
		//
		ICNSOffsetBlock AppendBlockSecond(
			ref string			sText,
			string				sName,	  // имя блока, к-рый добавляют
			//
			ICNSOffsetBlock_States	ioffsetblocks_States,// состояние для блока
			ICNSOffsetBlock		ioffsetblockParent,	// ссылка на род. блок или null
			string				sLabel		// метка
			);
		//
		// добавить новый блок в произвольный документ, если тот не имеют смещений для имени блоков sName
		//
		ICNSOffsetBlock AppendBlock(
			object				oDocument,
			ref string			sText,
			string				sName,	  // имя блока, к-рый добавляют
			//
			ICNSOffsetBlock_States	ioffsetblocks_States,// состояние для блока
			ICNSOffsetBlock		ioffsetblockParent,	// ссылка на род. блок или null
			string				sLabel		// метка
			);
		
		bool HighlightExtended {get; set;}
	}
	#endregion // interface ICNSComparedDocs
}

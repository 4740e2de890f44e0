-- Copying a file to the server, part 1 of 3: opens an empty binary stream through OLE Automation.
-- MoveScriptWrite.sql fills it and MoveScriptSave.sql writes it to a file; the three parts run as one batch.
DECLARE @hr int, @stream int, @data varbinary(max), @chunk varbinary(8000), @pos int, @source nvarchar(255), @description nvarchar(255)
EXEC @hr = sp_OACreate 'ADODB.Stream', @stream OUT
IF @hr = 0 EXEC @hr = sp_OASetProperty @stream, 'Type', 1
IF @hr = 0 EXEC @hr = sp_OAMethod @stream, 'Open'

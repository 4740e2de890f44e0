-- Part 2 of 3: appends the file's bytes, given as a binary literal, to the stream 8000 bytes at a time.
SET @data = <%Data%>
SET @pos = 1
WHILE @hr = 0 AND @pos <= DATALENGTH(@data)
BEGIN
	SET @chunk = SUBSTRING(@data, @pos, 8000)
	EXEC @hr = sp_OAMethod @stream, 'Write', NULL, @chunk
	SET @pos = @pos + 8000
END

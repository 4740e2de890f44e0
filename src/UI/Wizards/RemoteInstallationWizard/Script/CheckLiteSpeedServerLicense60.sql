-- Licence of the server-side backup component from version 6 on, as Edition / Expire Date rows.
-- No licence record of that component is known to this program, so no row is returned, which the
-- caller reads as "not licensed".
SELECT Edition = CAST(NULL AS nvarchar(64)), [Expire Date] = CAST(NULL AS datetime)
WHERE 1 = 0

// Stand-in for Microsoft SQL Server, which can't be had on these machines. It speaks enough TDS 7.4
// for the managed SqlClient that Mono ships, serves the stored procedures SP_PDF_GetTemplate and
// SP_PDF_SaveImport, sp_executesql and plain SQL batches, and keeps each database in a SQLite file.
// Sign-in is not rebuilt: any SQL login is accepted. No encryption.
// Usage: dotnet SqlServer.dll <data folder> [port, 1433 unless given]
using System.Net;
using System.Net.Sockets;
using System.Text;
using Microsoft.Data.Sqlite;

Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
Directory.CreateDirectory(args[0]);
var listener = new TcpListener(IPAddress.Loopback, args.Length > 1 ? int.Parse(args[1]) : 1433);
listener.Start();
Console.WriteLine("SQL Server stand-in listening on " + listener.LocalEndpoint + ", data in " + args[0]);
while (true)
{
    var client = listener.AcceptTcpClient();
    new Thread(() => new Session(client, args[0]).Run()) { IsBackground = true }.Start();
}

/// <summary>One client connection: its TDS messages in, its token streams out.</summary>
class Session(TcpClient client, string dataFolder)
{
    const byte DoneToken = 0xFD, DoneProcToken = 0xFE, DoneInProcToken = 0xFF;
    const ushort DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10;
    // SQL_Latin1_General_CP1_CI_AS: LCID 0x409, sort id 52 (code page 1252).
    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
    static readonly Encoding Ansi = Encoding.GetEncoding(1252);
    static readonly DateTime BaseDate = new DateTime(1900, 1, 1);

    const string TemplateColumns = "id INTEGER PRIMARY KEY AUTOINCREMENT, cust_id INT, description VARCHAR(100), "
        + "reference_x1 INT, reference_x2 INT, reference_y1 INT, reference_y2 INT, "
        + "document_date_x1 INT, document_date_x2 INT, document_date_y1 INT, document_date_y2 INT, "
        + "ship_date_x1 INT, ship_date_x2 INT, ship_date_y1 INT, ship_date_y2 INT, "
        + "price_x1 INT, price_x2 INT, price_y1 INT, price_y2 INT, "
        + "part_number_x1 INT, part_number_x2 INT, part_number_y1 INT, part_number_y2 INT, "
        + "comment_x1 INT, comment_x2 INT, comment_y1 INT, comment_y2 INT, "
        + "quantity_x1 INT, quantity_x2 INT, quantity_y1 INT, quantity_y2 INT, shift_detail_line INT";
    const string ImportColumns = "id INTEGER PRIMARY KEY AUTOINCREMENT, pdf_template_id INT, cust_id INT, "
        + "raw_text TEXT, regex_text TEXT, reference VARCHAR(100), document_date DATETIME, "
        + "ship_date DATETIME, line_num INT, part_num VARCHAR(100), quantity REAL, price MONEY, "
        + "comment TEXT, [user] VARCHAR(100)";
    const string SaveImport = "INSERT INTO pdf_import (pdf_template_id, cust_id, raw_text, regex_text, reference, "
        + "document_date, ship_date, line_num, part_num, quantity, price, comment, [user]) VALUES (@pdf_template_id, "
        + "@cust_id, @raw_text, @regex_text, @reference, @document_date, @ship_date, @line_num, @part_num, "
        + "@quantity, @price, @comment, @username)";

    readonly NetworkStream stream = client.GetStream();
    SqliteConnection db;
    byte[] msg;
    int pos;

    public void Run()
    {
        using (client)
        {
            try
            {
                while (true)
                {
                    byte type = ReadMessage();
                    var output = new BinaryWriter(new MemoryStream(), Encoding.Unicode);
                    switch (type)
                    {
                        case 0x12: PreLogin(output); break;
                        case 0x10: Login(output); break;
                        case 0x01: Batch(output); break;
                        case 0x03: Rpc(output); break;
                        default: return;
                    }
                    Send(((MemoryStream)output.BaseStream).ToArray());
                }
            }
            catch (Exception e)
            {
                // An IOException, end of stream included, only means the client has gone.
                if (e is not IOException)
                {
                    Console.WriteLine(e);
                }
            }
            finally
            {
                db?.Dispose();
            }
        }
    }

    /// <summary>Joins the packets of one message up to end of message.</summary>
    byte ReadMessage()
    {
        var body = new MemoryStream();
        var header = new byte[8];
        do
        {
            stream.ReadExactly(header);
            var data = new byte[(header[2] << 8 | header[3]) - 8];
            stream.ReadExactly(data);
            body.Write(data);
        }
        while ((header[1] & 0x01) == 0);
        msg = body.ToArray();
        pos = 0;
        return header[0];
    }

    /// <summary>Sends a tabular result in packets of at most 4096 bytes.</summary>
    void Send(byte[] body)
    {
        int offset = 0;
        byte packetId = 1;
        do
        {
            // Every response is cut into packets of at most 4096 bytes, whatever packet size the
            // client asked for at login. SQL Server sends packets of the size agreed at login
            // instead.
            int length = Math.Min(4088, body.Length - offset);
            bool last = offset + length == body.Length;
            stream.Write(new byte[] { 0x04, (byte)(last ? 1 : 0), (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, packetId++, 0 });
            stream.Write(body, offset, length);
            offset += length;
        }
        while (offset < body.Length);
    }

    static void PreLogin(BinaryWriter w)
    {
        // VERSION at 11 (6 bytes), ENCRYPTION at 17 (1 byte: not supported), terminator.
        w.Write(new byte[] { 0x00, 0, 11, 0, 6, 0x01, 0, 17, 0, 1, 0xFF, 16, 0, 0, 0, 0, 0, 0x02 });
    }

    void Login(BinaryWriter w)
    {
        string database = Utf16(BitConverter.ToUInt16(msg, 68), BitConverter.ToUInt16(msg, 70));
        // Any database name is accepted and gets its own SQLite file, created with both tables if
        // they are missing. SQL Server instead refuses a login to a database that does not exist.
        db = new SqliteConnection("Data Source=" + Path.Combine(dataFolder, database.ToLowerInvariant() + ".db"));
        db.Open();
        using (var create = db.CreateCommand())
        {
            create.CommandText = "CREATE TABLE IF NOT EXISTS pdf_template (" + TemplateColumns + ");"
                + "CREATE TABLE IF NOT EXISTS pdf_import (" + ImportColumns + ")";
            create.ExecuteNonQuery();
        }

        Token(w, 0xAD, t =>
        {
            t.Write((byte)1);
            t.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            BVarChar(t, "SQL Server stand-in");
            t.Write(new byte[] { 16, 0, 0, 0 });
        });
        Token(w, 0xE3, t =>
        {
            t.Write((byte)1);
            BVarChar(t, database);
            BVarChar(t, "master");
        });
        Token(w, 0xE3, t =>
        {
            t.Write((byte)7);
            t.Write((byte)5);
            t.Write(Collation);
            t.Write((byte)0);
        });
        Done(w, DoneToken, 0, 0, -1);
    }

    void Batch(BinaryWriter w)
    {
        SkipAllHeaders();
        // The batch text goes to SQLite unchanged. T-SQL that SQLite does not understand fails
        // here, though SQL Server would run it.
        string sql = Utf16(pos, (msg.Length - pos) / 2);
        try
        {
            Done(w, DoneToken, 0, 0xC3, Results(w, Execute(sql)));
        }
        catch (Exception e)
        {
            Error(w, e, "");
            Done(w, DoneToken, DoneError, 0, -1);
        }
    }

    void Rpc(BinaryWriter w)
    {
        SkipAllHeaders();
        ushort nameLength = ReadUInt16();
        // Of the procedure ids SqlClient can send in place of a name, only 10 (sp_executesql) is
        // known here. Any other id becomes an empty name and the not-found error, whereas SQL
        // Server runs those system procedures.
        string procedure = nameLength == 0xFFFF ? (ReadUInt16() == 10 ? "sp_executesql" : "") : ReadUtf16(nameLength);
        pos += 2;
        int returnStatus = 0;
        try
        {
            var parameters = new List<KeyValuePair<string, object>>();
            while (pos < msg.Length)
            {
                string name = ReadUtf16(msg[pos++]);
                pos++;
                parameters.Add(new KeyValuePair<string, object>(name, ReadValue()));
            }
            switch (procedure.ToUpperInvariant())
            {
                case "SP_PDF_GETTEMPLATE":
                    Done(w, DoneInProcToken, DoneMore, 0xC3, Results(w, Execute("SELECT * FROM pdf_template WHERE @id = 0 OR id = @id ORDER BY id", parameters)));
                    break;
                case "SP_PDF_SAVEIMPORT":
                    Done(w, DoneInProcToken, DoneMore, 0xC3, Results(w, Execute(SaveImport, parameters)));
                    using (var reader = Execute("SELECT last_insert_rowid()"))
                    {
                        reader.Read();
                        returnStatus = reader.GetInt32(0);
                    }
                    break;
                case "SP_EXECUTESQL":
                    Done(w, DoneInProcToken, DoneMore, 0xC3, Results(w, Execute((string)parameters[0].Value, parameters.Skip(2))));
                    break;
                default:
                    throw new InvalidOperationException("Could not find stored procedure '" + procedure + "'.");
            }
            w.Write((byte)0x79);
            w.Write(returnStatus);
            Done(w, DoneProcToken, 0, 0, -1);
        }
        catch (Exception e)
        {
            Error(w, e, procedure);
            Done(w, DoneProcToken, DoneError, 0, -1);
        }
    }

    SqliteDataReader Execute(string sql, IEnumerable<KeyValuePair<string, object>> parameters = null)
    {
        var command = db.CreateCommand();
        command.CommandText = sql;
        foreach (var parameter in parameters ?? Enumerable.Empty<KeyValuePair<string, object>>())
        {
            command.Parameters.AddWithValue(parameter.Key, parameter.Value ?? DBNull.Value);
        }
        return command.ExecuteReader();
    }

    /// <summary>
    /// Writes each result set as COLMETADATA and ROW tokens, each followed by a DONE, and returns
    /// the count of rows changed (-1: none). Declared column types give the TDS types: INT as int,
    /// REAL and FLOAT as float, MONEY as money, DATE... as datetime, anything else as nvarchar(max).
    /// </summary>
    static long Results(BinaryWriter w, SqliteDataReader reader)
    {
        using (reader)
        {
            do
            {
                if (reader.FieldCount == 0)
                {
                    continue;
                }
                bool hasRow = reader.Read();
                var types = new char[reader.FieldCount];
                w.Write((byte)0x81);
                w.Write((ushort)reader.FieldCount);
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    string declared = reader.GetDataTypeName(i).ToUpperInvariant();
                    types[i] = declared.Contains("INT") ? 'i' : declared.Contains("MONEY") ? 'm' : declared.Contains("DATE") ? 'd'
                        : declared.Contains("REAL") || declared.Contains("FLOA") ? 'f' : 's';
                    w.Write(0u);
                    w.Write((ushort)0x0001);
                    w.Write(types[i] switch { 'i' => new byte[] { 0x26, 4 }, 'f' => new byte[] { 0x6D, 8 }, 'm' => new byte[] { 0x6E, 8 }, 'd' => new byte[] { 0x6F, 8 }, _ => [0xE7, 0xFF, 0xFF, .. Collation] });
                    BVarChar(w, reader.GetName(i));
                }
                long rows = 0;
                for (; hasRow; hasRow = reader.Read(), rows++)
                {
                    w.Write((byte)0xD1);
                    for (int i = 0; i < types.Length; i++)
                    {
                        WriteValue(w, types[i], reader.IsDBNull(i) ? null : reader, i);
                    }
                }
                Done(w, DoneToken, DoneMore | DoneCount, 0xC1, rows);
            }
            while (reader.NextResult());
            return reader.RecordsAffected;
        }
    }

    static void WriteValue(BinaryWriter w, char type, SqliteDataReader reader, int i)
    {
        if (type == 's')
        {
            if (reader == null)
            {
                w.Write(ulong.MaxValue);
                return;
            }
            byte[] text = Encoding.Unicode.GetBytes(reader.GetString(i));
            w.Write((ulong)text.Length);
            if (text.Length > 0)
            {
                w.Write(text.Length);
                w.Write(text);
            }
            w.Write(0);
            return;
        }
        if (reader == null)
        {
            w.Write((byte)0);
            return;
        }
        switch (type)
        {
            case 'i':
                w.Write((byte)4);
                w.Write(reader.GetInt32(i));
                break;
            case 'f':
                w.Write((byte)8);
                w.Write(reader.GetDouble(i));
                break;
            case 'm':
                long money = (long)Math.Round(reader.GetDecimal(i) * 10000);
                w.Write((byte)8);
                w.Write((int)(money >> 32));
                w.Write((uint)money);
                break;
            default:
                DateTime date = reader.GetDateTime(i);
                w.Write((byte)8);
                w.Write((date.Date - BaseDate).Days);
                w.Write((uint)Math.Round(date.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond));
                break;
        }
    }

    /// <summary>Reads one RPC parameter value of the TDS types that SqlClient sends for these calls.</summary>
    object ReadValue()
    {
        byte type = msg[pos++];
        if (type == 0xA7 || type == 0xE7)
        {
            ushort maxLength = ReadUInt16();
            pos += 5;
            byte[] bytes = maxLength == 0xFFFF ? ReadPlp() : ReadBytes(ReadUInt16(), 0xFFFF);
            return bytes == null ? null : (type == 0xE7 ? Encoding.Unicode : Ansi).GetString(bytes);
        }
        pos++;
        int length = msg[pos++];
        int at = pos;
        pos += length;
        if (length == 0)
        {
            return null;
        }
        switch (type)
        {
            case 0x26:
                return length == 8 ? BitConverter.ToInt64(msg, at) : length == 4 ? BitConverter.ToInt32(msg, at) : length == 2 ? BitConverter.ToInt16(msg, at) : msg[at];
            case 0x68:
                return msg[at] != 0;
            case 0x6D:
                return length == 4 ? BitConverter.ToSingle(msg, at) : BitConverter.ToDouble(msg, at);
            case 0x6E:
                return (length == 4 ? BitConverter.ToInt32(msg, at) : (long)BitConverter.ToInt32(msg, at) << 32 | BitConverter.ToUInt32(msg, at + 4)) / 10000m;
            case 0x6F:
                return BaseDate.AddDays(BitConverter.ToInt32(msg, at)).AddTicks(BitConverter.ToUInt32(msg, at + 4) * TimeSpan.TicksPerSecond / 300);
            default:
                // Only the types handled above are read, and any other parameter type fails the
                // whole call. SQL Server accepts every TDS parameter type.
                throw new NotSupportedException("Parameter type 0x" + type.ToString("X2") + " is not supported.");
        }
    }

    /// <summary>A partially length-prefixed value: total length, then chunks up to a zero length.</summary>
    byte[] ReadPlp()
    {
        if (BitConverter.ToUInt64(msg, pos) == ulong.MaxValue)
        {
            pos += 8;
            return null;
        }
        pos += 8;
        var value = new MemoryStream();
        int chunk;
        while ((chunk = (int)BitConverter.ToUInt32(msg, pos)) != 0)
        {
            pos += 4;
            value.Write(ReadBytes(chunk, -1));
        }
        pos += 4;
        return value.ToArray();
    }

    byte[] ReadBytes(int length, int nullLength)
    {
        if (length == nullLength)
        {
            return null;
        }
        pos += length;
        return msg[(pos - length)..pos];
    }

    ushort ReadUInt16()
    {
        pos += 2;
        return BitConverter.ToUInt16(msg, pos - 2);
    }

    string ReadUtf16(int chars)
    {
        pos += chars * 2;
        return Utf16(pos - chars * 2, chars);
    }

    string Utf16(int at, int chars)
    {
        return Encoding.Unicode.GetString(msg, at, chars * 2);
    }

    void SkipAllHeaders()
    {
        pos = BitConverter.ToInt32(msg, 0);
    }

    static void Error(BinaryWriter w, Exception e, string procedure)
    {
        Token(w, 0xAA, t =>
        {
            t.Write(e is InvalidOperationException ? 2812 : 50000);
            t.Write((byte)1);
            t.Write((byte)16);
            t.Write((ushort)e.Message.Length);
            t.Write(Encoding.Unicode.GetBytes(e.Message));
            BVarChar(t, "SQL Server stand-in");
            BVarChar(t, procedure);
            t.Write(1);
        });
    }

    static void Done(BinaryWriter w, byte token, ushort status, ushort command, long count)
    {
        w.Write(token);
        w.Write((ushort)(count >= 0 ? status | DoneCount : status));
        w.Write(command);
        w.Write(Math.Max(count, 0));
    }

    /// <summary>A token with a two-byte length before its body.</summary>
    static void Token(BinaryWriter w, byte type, Action<BinaryWriter> body)
    {
        var content = new BinaryWriter(new MemoryStream(), Encoding.Unicode);
        body(content);
        byte[] bytes = ((MemoryStream)content.BaseStream).ToArray();
        w.Write(type);
        w.Write((ushort)bytes.Length);
        w.Write(bytes);
    }

    static void BVarChar(BinaryWriter w, string text)
    {
        w.Write((byte)text.Length);
        w.Write(Encoding.Unicode.GetBytes(text));
    }
}

// Stand-in for Microsoft SQL Server (TDS on loopback, work handed on to SQLite): this file splits a T-SQL batch
// into statements and rewrites the little T-SQL the project sends that SQLite does not take:
// "select top N" -> "LIMIT N" at the end of that (sub)query, getdate(), SCOPE_IDENTITY() and string "+" beside
// a string literal or a CAST(... as nvarchar(n)) -> "||".
// Text inside string literals, [bracketed] and "quoted" names and comments is never touched.
using System.Text;

static class TSql
{
    // The statements of a batch, translated for SQLite; empty statements are left out.
    public static List<string> Statements(string batch)
    {
        var result = new List<string>();
        var tokens = Tokenize(batch);
        var current = new List<string>();
        int depth = 0;
        foreach (string t in tokens)
        {
            if (t == "(") depth++;
            else if (t == ")" && depth > 0) depth--;
            if (t == ";" && depth == 0 && SQLitePCL.raw.sqlite3_complete(string.Concat(current) + ";") != 0)
            {
                Add(result, current);
                current = new List<string>();
            }
            else current.Add(t);
        }
        Add(result, current);
        return result;
    }

    static void Add(List<string> result, List<string> tokens)
    {
        if (tokens.Exists(t => Significant(t))) result.Add(Translate(tokens.ToArray()));
    }

    public static List<string> Tokenize(string s)
    {
        var list = new List<string>();
        int i = 0;
        while (i < s.Length)
        {
            char c = s[i];
            int j = i + 1;
            if (c == '\'' || c == '"' || c == '[')
            {
                char close = c == '[' ? ']' : c;
                while (j < s.Length)
                {
                    if (s[j] != close) j++;
                    else if (j + 1 < s.Length && s[j + 1] == close) j += 2;
                    else { j++; break; }
                }
            }
            else if (c == '-' && j < s.Length && s[j] == '-')
            {
                while (j < s.Length && s[j] != '\n') j++;
            }
            else if (c == '/' && j < s.Length && s[j] == '*')
            {
                int end = s.IndexOf("*/", j + 1, StringComparison.Ordinal);
                j = end < 0 ? s.Length : end + 2;
            }
            else if (char.IsWhiteSpace(c))
            {
                while (j < s.Length && char.IsWhiteSpace(s[j])) j++;
            }
            else if (IsWordChar(c))
            {
                while (j < s.Length && IsWordChar(s[j])) j++;
            }
            list.Add(s.Substring(i, j - i));
            i = j;
        }
        return list;
    }

    static bool IsWordChar(char c) => char.IsLetterOrDigit(c) || c == '_' || c == '@' || c == '#' || c == '$';

    static bool Significant(string t) =>
        t.Length > 0 && !char.IsWhiteSpace(t[0]) && !t.StartsWith("--") && !t.StartsWith("/*");

    static bool Is(string t, string word) => string.Equals(t, word, StringComparison.OrdinalIgnoreCase);

    static int Next(string[] tk, int i)
    {
        for (i++; i < tk.Length; i++) if (Significant(tk[i])) return i;
        return -1;
    }

    static int Prev(string[] tk, int i)
    {
        for (i--; i >= 0; i--) if (Significant(tk[i])) return i;
        return -1;
    }

    static bool IsNumber(string t) => t.Length > 0 && t.All(char.IsAsciiDigit);

    public static string Translate(string[] tk)
    {
        // string "+": decided on the untouched tokens first
        for (int i = 0; i < tk.Length; i++)
            if (tk[i] == "+" && (IsText(tk, Prev(tk, i), true) || IsText(tk, Next(tk, i), false)))
                tk[i] = "||";

        var sb = new StringBuilder();
        var limits = new Stack<string>();
        limits.Push(null);
        int lastSignificant = Prev(tk, tk.Length);
        for (int i = 0; i < tk.Length; i++)
        {
            string t = tk[i];
            int next = Next(tk, i);
            string nextTok = next < 0 ? "" : tk[next];
            if (t == "(")
            {
                limits.Push(null);
            }
            else if (t == ")")
            {
                string limit = limits.Count > 1 ? limits.Pop() : null;
                if (limit != null) sb.Append(" LIMIT ").Append(limit);
            }
            else if (Is(t, "select") && Is(nextTok, "top"))
            {
                int n = Next(tk, next);
                if (n >= 0 && IsNumber(tk[n]))
                {
                    limits.Pop();
                    limits.Push(tk[n]);
                    for (int r = next; r <= n; r++) tk[r] = "";
                    if (n + 1 < tk.Length && !Significant(tk[n + 1])) tk[n + 1] = "";
                }
            }
            else if (Is(t, "getdate") && nextTok == "(" && Next(tk, next) >= 0 && tk[Next(tk, next)] == ")")
            {
                int close = Next(tk, next);
                for (int r = i + 1; r <= close; r++) tk[r] = "";
                t = "datetime('now','localtime')";
            }
            else if (Is(t, "scope_identity") && nextTok == "(")
            {
                t = "last_insert_rowid";
            }
            else if (t.StartsWith('@'))
            {
                t = t.ToLowerInvariant(); // SQL Server parameter names are case-insensitive; SQLite's are not
            }
            sb.Append(t);
            if (i == lastSignificant && limits.Count == 1 && limits.Peek() != null) sb.Append(" LIMIT ").Append(limits.Peek());
        }
        return sb.ToString();
    }

    // Is the operand at index i (left of "+" when left is true) a string literal or a CAST(... as nvarchar(n))?
    static bool IsText(string[] tk, int i, bool left)
    {
        if (i < 0) return false;
        if (tk[i].StartsWith('\'')) return true;
        int open, close;
        if (left && tk[i] == ")")
        {
            close = i;
            open = Match(tk, i, -1);
            if (open < 0 || Prev(tk, open) < 0 || !Is(tk[Prev(tk, open)], "cast")) return false;
        }
        else if (!left && Is(tk[i], "cast") && Next(tk, i) >= 0 && tk[Next(tk, i)] == "(")
        {
            open = Next(tk, i);
            close = Match(tk, open, +1);
            if (close < 0) return false;
        }
        else return false;
        // the type after the last "as" at the cast's own level
        int depth = 0;
        for (int j = close - 1; j > open; j--)
        {
            if (tk[j] == ")") depth++;
            else if (tk[j] == "(") depth--;
            else if (depth == 0 && Is(tk[j], "as"))
            {
                int type = Next(tk, j);
                string name = type < 0 ? "" : tk[type].ToLowerInvariant();
                return name.Contains("char") || name.Contains("text");
            }
        }
        return false;
    }

    static int Match(string[] tk, int i, int step)
    {
        int depth = 0;
        for (; i >= 0 && i < tk.Length; i += step)
        {
            if (tk[i] == "(") depth += step;
            else if (tk[i] == ")") depth -= step;
            if (depth == 0) return i;
        }
        return -1;
    }
}

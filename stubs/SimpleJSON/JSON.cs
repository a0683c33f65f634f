// Stand-in for the SimpleJSON plugin: a JSON reader and writer with the members the program uses.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace SimpleJSON
{
    public static class JSON
    {
        public static JSONNode Parse(string texto) => JSONNode.Parse(texto);
    }

    public abstract class JSONNode
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public virtual string Value { get => ""; set { } }
        public virtual int Count => 0;
        public virtual bool IsNull => false;
        public virtual bool IsArray => false;
        public virtual bool IsObject => false;
        public virtual bool IsString => false;
        public virtual bool IsNumber => false;
        public virtual bool IsBoolean => false;

        /// <summary>
        /// Setting a key on anything but an object throws here, and a missing key reads as the
        /// shared null node, so node["a"]["b"] = x throws; SimpleJSON's base setter does nothing,
        /// and its lazy creator for a missing key builds the nested objects.
        /// </summary>
        public virtual JSONNode this[string clave] { get => JSONNull.Nulo; set => throw new InvalidOperationException("No es un objeto JSON"); }
        public virtual JSONNode this[int indice] { get => JSONNull.Nulo; set => throw new InvalidOperationException("No es un arreglo JSON"); }
        public virtual void Add(JSONNode valor) => throw new InvalidOperationException("No es un arreglo JSON");
        /// <summary>
        /// Add with a key throws on an array here; SimpleJSON's JSONArray appends the value and
        /// drops the key.
        /// </summary>
        public virtual void Add(string clave, JSONNode valor) => throw new InvalidOperationException("No es un objeto JSON");

        public virtual IEnumerable<JSONNode> Children => Enumerable.Empty<JSONNode>();
        protected virtual IEnumerable<KeyValuePair<string, JSONNode>> Pares => Enumerable.Empty<KeyValuePair<string, JSONNode>>();
        public IEnumerator<KeyValuePair<string, JSONNode>> GetEnumerator() => Pares.GetEnumerator();

        public virtual int AsInt => (int)AsDouble;
        public short AsShort => (short)AsInt;
        public virtual float AsFloat => (float)AsDouble;
        public virtual double AsDouble => double.TryParse(Value, NumberStyles.Float, Inv, out double d) ? d : 0;
        public virtual decimal AsDecimal => decimal.TryParse(Value, NumberStyles.Float, Inv, out decimal d) ? d : 0;
        /// <summary>
        /// Text other than true or false reads as false here; SimpleJSON reads such a non-empty
        /// value as true.
        /// </summary>
        public virtual bool AsBool => bool.TryParse(Value, out bool b) && b;
        public DateTime AsDateTime => DateTime.TryParse(Value, Inv, DateTimeStyles.None, out DateTime f) ? f : default;
        public virtual JSONArray AsArray => this as JSONArray;
        public virtual JSONObject AsObject => this as JSONObject;

        public override string ToString()
        {
            var sb = new StringBuilder();
            Escribir(sb);
            return sb.ToString();
        }

        internal abstract void Escribir(StringBuilder sb);

        // A missing key and a JSON null both compare equal to null.
        public static bool operator ==(JSONNode a, object b)
        {
            bool aNulo = a is null || a.IsNull;
            if (b is null || b is JSONNode n && n.IsNull) return aNulo;
            if (aNulo) return false;
            // Distinct nodes are equal only when they are the same object, so two strings with the
            // same text differ here, while SimpleJSON's JSONString and JSONNumber compare by
            // value.
            if (b is JSONNode) return ReferenceEquals(a, b);
            // Plain values are matched by text: a number read as 1.0 is not == 1 here, though
            // SimpleJSON compares the numbers.
            return a.Value == Convert.ToString(b, Inv);
        }
        public static bool operator !=(JSONNode a, object b) => !(a == b);
        public override bool Equals(object obj) => this == obj;
        public override int GetHashCode() => base.GetHashCode();

        public static implicit operator string(JSONNode n) => n == null ? null : n.Value;
        public static implicit operator int(JSONNode n) => n == null ? 0 : n.AsInt;
        public static implicit operator float(JSONNode n) => n == null ? 0 : n.AsFloat;
        public static implicit operator double(JSONNode n) => n == null ? 0 : n.AsDouble;
        public static implicit operator decimal(JSONNode n) => n == null ? 0 : n.AsDecimal;
        public static implicit operator bool(JSONNode n) => n != null && n.AsBool;
        public static implicit operator JSONNode(string s) => s == null ? (JSONNode)JSONNull.Nulo : new JSONString(s);
        public static implicit operator JSONNode(int v) => new JSONNumber(v.ToString(Inv));
        public static implicit operator JSONNode(float v) => new JSONNumber(v.ToString("R", Inv));
        public static implicit operator JSONNode(double v) => new JSONNumber(v.ToString("R", Inv));
        public static implicit operator JSONNode(decimal v) => new JSONNumber(v.ToString(Inv));
        public static implicit operator JSONNode(bool v) => new JSONBool(v);
        public static implicit operator JSONNode(KeyValuePair<string, JSONNode> par) => par.Value;

        public static JSONNode Parse(string texto)
        {
            if (string.IsNullOrWhiteSpace(texto)) return JSONNull.Nulo;
            var lector = new Lector(texto);
            JSONNode nodo = lector.Valor();
            lector.Espacios();
            if (lector.Pos < texto.Length) throw lector.Error("texto sobrante");
            return nodo;
        }

        internal static void EscribirCadena(StringBuilder sb, string s)
        {
            sb.Append('"');
            foreach (char c in s)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    default:
                        if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
                        else sb.Append(c);
                        break;
                }
            }
            sb.Append('"');
        }

        class Lector
        {
            readonly string t;
            public int Pos;
            public Lector(string texto) { t = texto; }

            public FormatException Error(string que) => new FormatException($"JSON inválido en la posición {Pos}: {que}");

            public void Espacios()
            {
                while (Pos < t.Length && char.IsWhiteSpace(t[Pos])) Pos++;
            }

            char Siguiente()
            {
                Espacios();
                if (Pos >= t.Length) throw Error("fin inesperado");
                return t[Pos];
            }

            void Esperar(char c)
            {
                if (Siguiente() != c) throw Error($"se esperaba '{c}'");
                Pos++;
            }

            public JSONNode Valor()
            {
                char c = Siguiente();
                switch (c)
                {
                    case '{': return Objeto();
                    case '[': return Arreglo();
                    case '"': return new JSONString(Cadena());
                    case 't': Palabra("true"); return new JSONBool(true);
                    case 'f': Palabra("false"); return new JSONBool(false);
                    case 'n': Palabra("null"); return new JSONNull();
                    default:
                        if (c == '-' || char.IsDigit(c)) return Numero();
                        throw Error($"carácter inesperado '{c}'");
                }
            }

            void Palabra(string p)
            {
                if (string.CompareOrdinal(t, Pos, p, 0, p.Length) != 0) throw Error($"se esperaba {p}");
                Pos += p.Length;
            }

            JSONObject Objeto()
            {
                var obj = new JSONObject();
                Pos++;
                if (Siguiente() == '}') { Pos++; return obj; }
                while (true)
                {
                    if (Siguiente() != '"') throw Error("se esperaba una clave");
                    string clave = Cadena();
                    Esperar(':');
                    obj[clave] = Valor();
                    char c = Siguiente();
                    Pos++;
                    if (c == '}') return obj;
                    if (c != ',') throw Error("se esperaba ',' o '}'");
                }
            }

            JSONArray Arreglo()
            {
                var arr = new JSONArray();
                Pos++;
                if (Siguiente() == ']') { Pos++; return arr; }
                while (true)
                {
                    arr.Add(Valor());
                    char c = Siguiente();
                    Pos++;
                    if (c == ']') return arr;
                    if (c != ',') throw Error("se esperaba ',' o ']'");
                }
            }

            JSONNumber Numero()
            {
                int inicio = Pos;
                if (t[Pos] == '-') Pos++;
                while (Pos < t.Length && (char.IsDigit(t[Pos]) || "+-.eE".IndexOf(t[Pos]) >= 0)) Pos++;
                string num = t.Substring(inicio, Pos - inicio);
                if (!double.TryParse(num, NumberStyles.Float, Inv, out _)) throw Error($"número inválido '{num}'");
                return new JSONNumber(num);
            }

            string Cadena()
            {
                var sb = new StringBuilder();
                Pos++;
                while (true)
                {
                    if (Pos >= t.Length) throw Error("cadena sin cerrar");
                    char c = t[Pos++];
                    if (c == '"') return sb.ToString();
                    if (c != '\\') { sb.Append(c); continue; }
                    if (Pos >= t.Length) throw Error("cadena sin cerrar");
                    char e = t[Pos++];
                    switch (e)
                    {
                        case 'n': sb.Append('\n'); break;
                        case 'r': sb.Append('\r'); break;
                        case 't': sb.Append('\t'); break;
                        case 'b': sb.Append('\b'); break;
                        case 'f': sb.Append('\f'); break;
                        case 'u':
                            if (Pos + 4 > t.Length || !int.TryParse(t.Substring(Pos, 4), NumberStyles.HexNumber, Inv, out int u))
                                throw Error("escape \\u inválido");
                            sb.Append((char)u);
                            Pos += 4;
                            break;
                        default: sb.Append(e); break;
                    }
                }
            }
        }
    }

    public class JSONObject : JSONNode
    {
        readonly List<KeyValuePair<string, JSONNode>> campos = new List<KeyValuePair<string, JSONNode>>();

        public override bool IsObject => true;
        public override int Count => campos.Count;

        public override JSONNode this[string clave]
        {
            get
            {
                int i = campos.FindIndex(p => p.Key == clave);
                return i < 0 ? JSONNull.Nulo : campos[i].Value;
            }
            set
            {
                int i = campos.FindIndex(p => p.Key == clave);
                var par = new KeyValuePair<string, JSONNode>(clave, value ?? new JSONNull());
                if (i < 0) campos.Add(par); else campos[i] = par;
            }
        }

        public override JSONNode this[int indice]
        {
            get => indice >= 0 && indice < campos.Count ? campos[indice].Value : JSONNull.Nulo;
            set => campos[indice] = new KeyValuePair<string, JSONNode>(campos[indice].Key, value ?? new JSONNull());
        }

        public override void Add(string clave, JSONNode valor) => this[clave] = valor;
        public override IEnumerable<JSONNode> Children => campos.Select(p => p.Value);
        protected override IEnumerable<KeyValuePair<string, JSONNode>> Pares => campos;

        internal override void Escribir(StringBuilder sb)
        {
            sb.Append('{');
            for (int i = 0; i < campos.Count; i++)
            {
                if (i > 0) sb.Append(',');
                EscribirCadena(sb, campos[i].Key);
                sb.Append(':');
                campos[i].Value.Escribir(sb);
            }
            sb.Append('}');
        }
    }

    public class JSONArray : JSONNode
    {
        readonly List<JSONNode> elementos = new List<JSONNode>();

        public override bool IsArray => true;
        public override int Count => elementos.Count;

        public override JSONNode this[int indice]
        {
            get => indice >= 0 && indice < elementos.Count ? elementos[indice] : JSONNull.Nulo;
            // An index past the end throws here; SimpleJSON's JSONArray appends the value instead.
            set => elementos[indice] = value ?? new JSONNull();
        }

        public override void Add(JSONNode valor) => elementos.Add(valor ?? new JSONNull());
        public override IEnumerable<JSONNode> Children => elementos;
        protected override IEnumerable<KeyValuePair<string, JSONNode>> Pares =>
            elementos.Select(e => new KeyValuePair<string, JSONNode>(null, e));

        internal override void Escribir(StringBuilder sb)
        {
            sb.Append('[');
            for (int i = 0; i < elementos.Count; i++)
            {
                if (i > 0) sb.Append(',');
                elementos[i].Escribir(sb);
            }
            sb.Append(']');
        }
    }

    public class JSONString : JSONNode
    {
        string valor;
        public JSONString(string valor) { this.valor = valor; }
        public override string Value { get => valor; set => valor = value; }
        public override bool IsString => true;
        internal override void Escribir(StringBuilder sb) => EscribirCadena(sb, valor);
    }

    public class JSONNumber : JSONNode
    {
        string texto;
        /// <summary>
        /// The text is kept as read or made, so a decimal 12500.0 is written back as 12500.0;
        /// SimpleJSON stores a double and writes 12500.
        /// </summary>
        public JSONNumber(string texto) { this.texto = texto; }
        public override string Value { get => texto; set => texto = value; }
        public override bool IsNumber => true;
        public override bool AsBool => AsDouble != 0;
        internal override void Escribir(StringBuilder sb) => sb.Append(texto);
    }

    public class JSONBool : JSONNode
    {
        bool valor;
        public JSONBool(bool valor) { this.valor = valor; }
        /// <summary>
        /// Text that is not a boolean throws here; SimpleJSON's setter leaves the value unchanged.
        /// </summary>
        public override string Value { get => valor ? "true" : "false"; set => valor = bool.Parse(value); }
        public override bool IsBoolean => true;
        public override bool AsBool => valor;
        public override double AsDouble => valor ? 1 : 0;
        public override decimal AsDecimal => valor ? 1 : 0;
        internal override void Escribir(StringBuilder sb) => sb.Append(Value);
    }

    // JSON null, and what a missing key or index reads as.
    public class JSONNull : JSONNode
    {
        internal static readonly JSONNull Nulo = new JSONNull();
        /// <summary>
        /// A JSON null's Value is null here, so it converts to a null string; in SimpleJSON it is
        /// the text "null".
        /// </summary>
        public override string Value { get => null; set { } }
        public override bool IsNull => true;
        public override bool AsBool => false;
        /// <summary>
        /// This is a new array attached to nothing, so adding to it changes no parent; SimpleJSON's
        /// lazy creator for a missing key puts the new array into its parent.
        /// </summary>
        public override JSONArray AsArray => new JSONArray();
        public override JSONObject AsObject => new JSONObject();
        internal override void Escribir(StringBuilder sb) => sb.Append("null");
    }
}

// Stand-in for Mono.Android's Java.Lang.Object and Java.IO.File (the Java peers the app's Android code names).
namespace Java.Lang
{
    public class Object
    {
        readonly string text;

        public Object() { }

        Object(string text) { this.text = text; }

        public static implicit operator Object(string value) => value == null ? null : new Object(value);

        public override string ToString() => text ?? base.ToString();
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path) { AbsolutePath = System.IO.Path.GetFullPath(path); }

        public string AbsolutePath { get; }

        public override string ToString() => AbsolutePath;
    }
}

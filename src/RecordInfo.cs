using System.Windows.Forms;

namespace DocumentFormatting
{
    /// <summary>
    /// Mutable record: the constructor sets every field, and each paired setter can replace it
    /// later.
    /// </summary>
    public  class RecordInfo
    {
      private  string name;
      private  string code;
      private  string label;
      private  string category;
      private  string description;
      private  string comment;
      private  string note;
      private  int priority;
      private  int limit;

      
      /// <summary>
      /// Each value is an overloaded method pair rather than a property: Name() reads and Name(x)
      /// writes.
      /// </summary>
      public string Name()
      {
          
          return name;
      }
      public void Name(string o)
      {
          // Gán lại giá trị mới
          name = o;
      }

      public string Code()
      {
          return code;
      }

      public void Code(string o)
      {
          // Gán lại giá trị mới
          code = o;
      }

      public string Label()
      {
          return label;
      }
      public void Label(string o)
      {
          // Gán lại giá trị mới
          label = o;
      }

      public string Category()
      {
          return category;
      }

      public void Category(string o)
      {
          // Gán lại giá trị mới
          category = o;
      }

      public string Description()
      {
          return description;
      }
      public void Description(string o)
      {
          // Gán lại giá trị mới
          description = o;
      }

      public string Comment()
      {
          return comment;
      }

      public void Comment(string o)
      {
          // Gán lại giá trị mới
          comment = o;
      }

      public string Note()
      {
          return note;
      }
      public void Note(string o)
      {
          // Gán lại giá trị mới
          note = o;
      }

      public int Priority()
      {
          return priority;
      }

      public void Priority(int o)
      {
          // Gán lại giá trị mới
          priority = o;
      }

      public int Limit()
      {
          return limit;
      }
      public void Limit(int o)
      {
          // Gán lại giá trị mới
          limit = o;
      }

      /// <summary>
      /// Only the first four arguments are required. s, t and u default to empty strings, and v and
      /// w default to -1. Nothing is checked, so null passes straight through.
      /// </summary>
      public RecordInfo(string o, string p, string q, string r, string s = "", string t = "", string u = "", int v = -1, int w = -1)
      {
          Name(o);
          this.Code(p);
          this.Label(q);
          this.Category(r);
          this.Description(s);
          this.Comment(t);
          this.Note(u);
          Priority(v);
          this.Limit(w);
      }


    }
}

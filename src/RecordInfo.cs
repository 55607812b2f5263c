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
      private  int start;
      private  int end;

      
      /// <summary>
      /// Each value is an overloaded method pair rather than a property: Name() reads and Name(x)
      /// writes.
      /// </summary>
      public string Name()
      {
          
          return name;
      }
      public void Name(string value)
      {
          // Gán lại giá trị mới
          name = value;
      }

      public string Code()
      {
          return code;
      }

      public void Code(string value)
      {
          // Gán lại giá trị mới
          code = value;
      }

      public string Label()
      {
          return label;
      }
      public void Label(string value)
      {
          // Gán lại giá trị mới
          label = value;
      }

      public string Category()
      {
          return category;
      }

      public void Category(string value)
      {
          // Gán lại giá trị mới
          category = value;
      }

      public string Description()
      {
          return description;
      }
      public void Description(string value)
      {
          // Gán lại giá trị mới
          description = value;
      }

      public string Comment()
      {
          return comment;
      }

      public void Comment(string value)
      {
          // Gán lại giá trị mới
          comment = value;
      }

      public string Note()
      {
          return note;
      }
      public void Note(string value)
      {
          // Gán lại giá trị mới
          note = value;
      }

      public int Start()
      {
          return start;
      }

      public void Start(int value)
      {
          // Gán lại giá trị mới
          start = value;
      }

      public int End()
      {
          return end;
      }
      public void End(int value)
      {
          // Gán lại giá trị mới
          end = value;
      }

      /// <summary>
      /// Only the first four arguments are required. description, comment and note default to
      /// empty strings, and start and end to -1. Nothing is checked, so null passes straight
      /// through.
      /// </summary>
      public RecordInfo(string name, string code, string label, string category, string description = "", string comment = "", string note = "", int start = -1, int end = -1)
      {
          Name(name);
          this.Code(code);
          this.Label(label);
          this.Category(category);
          this.Description(description);
          this.Comment(comment);
          this.Note(note);
          Start(start);
          this.End(end);
      }


    }
}

/*
 * Builds an immutable chain of name and value pairs for log messages, where each And links a new
 * node to the previous one.
 */
namespace ValnoRa.Base.Logging
{
    public class LogParams
    {
        private readonly string name;

        private readonly LogParams parent;

        private readonly string value;

        private LogParams(LogParams parent, string name, object value)
        {
            this.name = name;
            // Values are turned into text when the node is created, and null becomes NULL.
            this.value = (value != null) ? value.ToString() : "NULL";
            this.parent = parent;
        }

        public static LogParams Add(string name, object value)
        {
            return new LogParams(null, name, value);
        }

        public LogParams And(string name, object value)
        {
            return new LogParams(this, name, value);
        }

        public override string ToString()
        {
            string str = this.name + "=";
            str = (this.value != null) ? (str + this.value) : (str + "<NULL>");
            if (this.parent == null)
            {
                return str;
            }
            // Parent text comes first, so pairs print in the order they were added: Add("a",
            // 1).And("b", null) gives a=1, b=NULL.
            return (this.parent.ToString() + ", " + str);
        }
    }
}

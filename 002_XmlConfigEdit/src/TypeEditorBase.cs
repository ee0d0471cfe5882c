/*
 * Base for the type-parameter panels that TypeEditor builds. It holds the edited field and an
 * error message for failed validation.
 */
using System.Windows.Controls;

namespace XmlConfigEdit
{
    public class TypeEditorBase : UserControl
    {
        public BaseEditor baseEditor;
        public string errorMsg = string.Empty;

        public TypeEditorBase(BaseEditor editor)
        {
            baseEditor = editor;
        }

        public virtual bool IsValid()
        {
            // A panel that does not override this fails TypeEditor.Save.
            return false;
        }

        public virtual void Save()
        {

        }
    }
}

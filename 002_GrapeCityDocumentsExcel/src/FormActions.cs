/*
 * Models the actions a form control can run. ActionNode is the base with a parent link, and
 * TextAction, FieldListAction and SubmitFormAction carry a script text, a field list, or a submit
 * target with its options. ActionSet holds at most one action per event, from press and release
 * through focus, change, calculate, format, validate and reset. All members are plain settable
 * values and lists, and nothing here runs an action.
 */
using System.Collections.Generic;
using GrapeCity.Documents.Pdf.Actions;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The base class of a form action.
    /// </summary>
    internal abstract class ActionNode
    {
        /// <summary>
        /// Null until assigned; nothing here sets it.
        /// </summary>
        private ActionNode _parent;

        public ActionNode Parent
        {
            get => _parent;
            set => _parent = value;
        }

        /// <summary>
        /// Protected so only derived action kinds can be created.
        /// </summary>
        protected ActionNode()
        {
        }
    }

    /// <summary>
    /// An action defined by a text.
    /// </summary>
    internal class TextAction : ActionNode
    {
        private string _text;

        public TextAction()
        {
        }

        /// <summary>
        /// Sets Text through the property, the same as the parameterless form followed by assigning
        /// Text.
        /// </summary>
        public TextAction(string text)
        {
            Text = text;
        }

        public string Text
        {
            get => _text;
            set => _text = value;
        }
    }

    /// <summary>
    /// An action that works with a list of form fields.
    /// </summary>
    internal class FieldListAction : ActionNode
    {
        /// <summary>
        /// Backs the bool Parent below, which hides the inherited ActionNode Parent rather than
        /// overriding it.
        /// </summary>
        private bool _parent;

        public List<ActionFieldsBase.IFieldDef> Fields => _fields;

        /// <summary>
        /// Hides ActionNode.Parent with new. Code that holds this object as an ActionNode reads the
        /// parent node, while code that holds it as FieldListAction reads this flag, so the static
        /// type decides which one a call touches.
        /// </summary>
        public new bool Parent
        {
            get => _parent;
            set => _parent = value;
        }

        /// <summary>
        /// Created with the instance and never replaced, so callers add field definitions to it in
        /// place.
        /// </summary>
        private readonly List<ActionFieldsBase.IFieldDef> _fields = new List<ActionFieldsBase.IFieldDef>();
    }

    /// <summary>
    /// An action that submits form fields.
    /// </summary>
    internal class SubmitFormAction : ActionNode
    {
        /// <summary>
        /// Same hiding pattern as FieldListAction: this bool Parent shadows the inherited node
        /// link.
        /// </summary>
        private bool _parent;
        private string _url;
        private bool _includeEmpty;
        private bool _canonical;
        private bool _embedFields;
        private bool _hidden;
        /// <summary>
        /// Until set, this holds the enum's default (zero) value.
        /// </summary>
        private FormFieldSubmitFormatType _format;

        public List<ActionFieldsBase.IFieldDef> Fields => _fields;

        public new bool Parent
        {
            get => _parent;
            set => _parent = value;
        }

        private readonly List<ActionFieldsBase.IFieldDef> _fields = new List<ActionFieldsBase.IFieldDef>();

        public SubmitFormAction()
        {
        }

        /// <summary>
        /// With the parameterless constructor, Url stays null until assigned.
        /// </summary>
        public SubmitFormAction(string url)
        {
            Url = url;
        }

        public string Url
        {
            get => _url;
            set => _url = value;
        }

        public bool IncludeEmpty
        {
            get => _includeEmpty;
            set => _includeEmpty = value;
        }

        public bool Canonical
        {
            get => _canonical;
            set => _canonical = value;
        }

        public bool EmbedFields
        {
            get => _embedFields;
            set => _embedFields = value;
        }

        public bool Hidden
        {
            get => _hidden;
            set => _hidden = value;
        }

        public FormFieldSubmitFormatType Format
        {
            get => _format;
            set => _format = value;
        }
    }

    /// <summary>
    /// The actions of a form control, one per event.
    /// </summary>
    internal class ActionSet
    {
        /// <summary>
        /// Each event slot is null until an action is assigned, and one slot holds one action.
        /// </summary>
        private ActionNode _onPress;
        private ActionNode _onRelease;
        private ActionNode _onEnter;
        private ActionNode _onExit;
        private ActionNode _onFocus;
        private ActionNode _onBlur;
        private ActionNode _onChange;
        private ActionNode _onCalculate;
        private ActionNode _onFormat;
        private ActionNode _onValidate;
        private ActionNode _onReset;

        public ActionNode OnPress
        {
            get => _onPress;
            set => _onPress = value;
        }

        public ActionNode OnRelease
        {
            get => _onRelease;
            set => _onRelease = value;
        }

        public ActionNode OnEnter
        {
            get => _onEnter;
            set => _onEnter = value;
        }

        public ActionNode OnExit
        {
            get => _onExit;
            set => _onExit = value;
        }

        public ActionNode OnFocus
        {
            get => _onFocus;
            set => _onFocus = value;
        }

        public ActionNode OnBlur
        {
            get => _onBlur;
            set => _onBlur = value;
        }

        public ActionNode OnChange
        {
            get => _onChange;
            set => _onChange = value;
        }

        public ActionNode OnCalculate
        {
            get => _onCalculate;
            set => _onCalculate = value;
        }

        public ActionNode OnFormat
        {
            get => _onFormat;
            set => _onFormat = value;
        }

        public ActionNode OnValidate
        {
            get => _onValidate;
            set => _onValidate = value;
        }

        public ActionNode OnReset
        {
            get => _onReset;
            set => _onReset = value;
        }
    }
}

/*
 * Keeps a worksheet's form controls as ordered wrapper objects with a case-insensitive name index,
 * both filled at construction from the bindings held by the control registry. Each binding is
 * turned into the matching control class by its kind and tied to its drawing shape on the sheet by
 * shape id. New controls come from AddControl, which picks a free shape id and a free name number,
 * builds or clones the binding, and then registers it with the registry, this collection, the
 * sheet's shapes and the name index. Option buttons and group boxes are also tracked by an
 * OptionButtonGroupManager that is rebuilt from the current list.
 */
using GrapeCity.Documents.Excel.Drawing;
using GrapeCity.Documents.Excel.Drawing.OOModels;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace GrapeCity.Documents.Excel.Forms
{
  internal class ControlCollection : IControlCollection
  {
    /// <summary>
    /// Source of the bindings read at construction; AddControl and RemoveControl keep it in step
    /// with this collection.
    /// </summary>
    private readonly ControlSyncBase registry;
    /// <summary>
    /// Controls in load and insertion order; int indexing, IndexOf and enumeration all follow this
    /// list.
    /// </summary>
    private readonly List<ControlBase> controls = new List<ControlBase>();
    /// <summary>
    /// Name index; because of OrdinalIgnoreCase, 'Button 1' and 'BUTTON 1' count as the same name.
    /// </summary>
    private readonly Dictionary<string, ControlBase> controlsByName = new Dictionary<string, ControlBase>(StringComparer.OrdinalIgnoreCase);
    private readonly IWorksheet sheet;
    private OptionButtonGroupManager groupManager;

    public ControlCollection(IWorksheet worksheet, ControlSyncBase controlRegistry)
    {
      sheet = worksheet;
      registry = controlRegistry;

      foreach (FormContextBinding shapeCtrlWrap in controlRegistry.FormControls)
      {
        ControlBase formControl = CreateControl(shapeCtrlWrap);

        // A binding whose name matches an earlier one, ignoring case, is skipped, so the first
        // control with that name wins and the later one is neither listed nor indexed.
        if(controlsByName.ContainsKey(formControl.Name) == false)
        {
          controls.Add(formControl);
          controlsByName.Add(formControl.Name, formControl);
          // The shape already holds its binding (its constructor) and reaches its control through the sheet's Controls (FormControlShape.FormulaText).
        }
      }

      // Grouping runs only after every binding has been turned into a control, since it scans the
      // full list.
      BuildOptionGroups();
    }

    /// <summary>
    /// Replaces LayoutManager with a new manager and fills it from the current list.
    /// </summary>
    private void BuildOptionGroups()
    {
      // Parse relationships between groupbox and radio buttons

      LayoutManager = new OptionButtonGroupManager(this);

      // All group boxes are registered before any option button is assigned, so each assignment
      // sees the complete set of boxes.
      foreach(GroupBoxControl groupBox in controls.OfType<GroupBoxControl>())
      {
        LayoutManager.AddGroupBox(groupBox, false);
      }

      foreach(OptionButtonControl optionButton in controls.OfType<OptionButtonControl>())
      {
        LayoutManager.AssignToGroup(optionButton, false, false);
      }

      // Linked cells and selections are refreshed only once the grouping is complete.
      LayoutManager.RefreshLinkedCells();
      LayoutManager.RecalculateSelections();
    }

    public void RebuildOptionGroups()
    {
      // The old manager is cleared before BuildOptionGroups swaps in a new one.
      LayoutManager.Clear();
      BuildOptionGroups();
    }

    public IControl this[string name]
    {
      get
      {
        // A missing name leaves result at null, so this indexer returns null instead of throwing.
        controlsByName.TryGetValue(name, out ControlBase result);
        return result;
      }
    }

    public IControl this[int index]
    {
      get
      {
        // Unlike the name indexer, an index outside 0..Count-1 throws from List.
        return controls[index];
      }
    }

    public int Count
    {
      get
      {
        return controls.Count;
      }
    }


    public IWorksheet Worksheet
    {
      get
      {
        return sheet;
      }
    }

    private ControlBase CreateControl(FormContextBinding binding)
    {
      ControlBase result = null;

      // The shape kind stored on the binding picks the wrapper class; a kind with no case here
      // leaves result null and throws below.
      switch(binding.Parent.LayoutOptions)
      {
        case FormControlKind.Button:
          result = new ButtonControl();
          break;
        case FormControlKind.Radio:
          result = new OptionButtonControl();
          break;
        case FormControlKind.GBox:
          result = new GroupBoxControl();
          break;
        case FormControlKind.Label:
          result = new LabelControl();
          break;
        case FormControlKind.Scroll:
          result = new ScrollBarControl();
          break;
        case FormControlKind.Drop:
          result = new DropDownControl();
          break;
        case FormControlKind.CheckBox:
          result = new CheckBoxControl();
          break;
        case FormControlKind.Spin:
          result = new SpinnerControl2();
          break;
        case FormControlKind.List:
          result = new ListBoxControl();
          break;
      }

      if(result == null)
        throw new ArgumentException("Unknown ctrlProp.ObjectType : " + binding.Parent.LayoutOptions.ToString());

      result.ControlModel = binding;
      result.Sheet = this;
      // The drawing shape is found by the shape id held in the binding; if it is missing or is not
      // a form control shape, DrawingShape stays unset.
      DrawingShape shp = ((Drawing.IDrawingHost)(DrawingSheetHost)Worksheet).Shapes.FindShapeById(binding.ShapeSettings.ShapeId);

      if(shp != null && shp.Type == ShapeType.FormControl)
      {
        result.DrawingShape = (FormControlShape)shp;
        result.DrawingShape.RefreshBounds();
      }

      return result;
    }

    /// <summary>
    /// Returns the first id, counting up from a base set by the sheet index, that no sheet shape
    /// uses and, when a group slot is given, that the slot does not hold. For sheet index 0 the
    /// search starts at 1025, for index 2 at 3073.
    /// </summary>
    private int GetNextShapeId(Drawing.ShapeGroup slot = null)
    {
      ShapeCollection shapes = ((Drawing.IDrawingHost)(DrawingSheetHost)Worksheet).Shapes;

      // The following value is fixed. O.S. sheet1 contains ObjId = 1025.
      for(int nextObjId = (Worksheet.Index + 1) * 1024 + 1; nextObjId < int.MaxValue - 1; nextObjId++)
      {
        if(shapes.FindShapeById(nextObjId) != null)
          continue;

        if(slot != null)
        {
          if(slot.ContainsId(nextObjId) == true)
            continue;
        }

        return nextObjId;
      }

      throw new InvalidOperationException("Shape count exceeded the max count limit.");
    }

    /// <summary>
    /// Finds a number to append to prefix, starting at controls.Count + 1 and skipping any 'prefix
    /// n' already used as a shape name. With three controls and prefix 'Button', it tries 'Button
    /// 4', then 'Button 5' if that is taken. Returns only the number as text, or a new GUID if no
    /// number is free.
    /// </summary>
    private string GetNextNameSuffix(string prefix)
    {
      ShapeCollection shapes = ((Drawing.IDrawingHost)(DrawingSheetHost)Worksheet).Shapes;

      for(int i = controls.Count + 1; i < int.MaxValue - 1; i++)
      {
        string name = string.Concat(prefix, " ", i);

        if(shapes.FindShapeByName(name) != null)
          continue;

        // Control name starts with 1.
        return i.ToString(CultureInfo.InvariantCulture);
      }

      return Guid.NewGuid().ToString();
    }

    /// <summary>
    /// Creates a control, its binding and its drawing shape. Label on the bounds carries the name
    /// number and ZOrder carries the new shape id. With source, a clone of that binding is given
    /// the new identity; without it, the renderer builds each part of a fresh binding.
    /// </summary>
    internal TControl AddControl<TControl>(double left, double top, double width, double height, FormContextBinding source = null, Drawing.ShapeGroup group = null) where TControl : ControlBase, new()
    {
      TControl result = new TControl() { Sheet = this };
      ControlPeer formControlHelper = result.CreateRenderer();
      DrawingBounds anchor = new DrawingBounds()
      {
        Height = height,
        Left = left,
        Top = top,
        Width = width,
        Label = GetNextNameSuffix(formControlHelper.GetDefaultName()),
        ZOrder = GetNextShapeId(group)
      };

      if(source != null)
      {
        FormContextBinding newFormControl = source.Clone();
        ApplyShapeIdentity(formControlHelper, anchor, newFormControl);
        result.ControlModel = newFormControl;
      }
      else
      {
        result.ControlModel = new FormContextBinding(formControlHelper.CreateVmlShapeModel(anchor),
          formControlHelper.BuildShapeModel(anchor), formControlHelper.CreateControlProperties(anchor), formControlHelper.CreateControlPart(anchor));
      }

      registry.AddFormControl(result.ControlModel);
      controls.Add(result);
      FormControlShape newShape = new FormControlShape((Drawing.IDrawingHost)((DrawingSheetHost)this.Worksheet).SheetDataAccess, result.ControlModel, anchor);

      // Shapes inside a group are not added to the sheet's top-level shape collection.
      if(group == null)
        ((Drawing.IDrawingHost)(DrawingSheetHost)this.Worksheet).Shapes.AddShapeItem(newShape);

      result.DrawingShape = newShape;
      // Dictionary.Add throws if a control with this name, ignoring case, is already indexed.
      controlsByName.Add(result.Name, result);
      return result;
    }

    /// <summary>
    /// Writes the new identity into a cloned binding: the body id and ShapeId become bounds.ZOrder,
    /// the name becomes the default name plus the number in bounds.Label, and the object name
    /// becomes '_x0000_s' plus the id, e.g. '_x0000_s1025' for id 1025. OriginalName is reset so a
    /// later Rename records the new object name.
    /// </summary>
    private static void ApplyShapeIdentity(ControlPeer builder, DrawingBounds bounds, FormContextBinding binding)
    {
      BodyModel forShape = binding.ShapeModel.NonVisualShape.Body;
      forShape.Id = bounds.ZOrder;
      forShape.Name = builder.GetDefaultName() + " " + bounds.Label;
      // Only the first ClientMacroObject in the extension list gets the new shape id text; if
      // there is none, that step is skipped.
      ClientMacroObject cNvPrProperties = forShape.ExtensionList.b.OfType<ClientMacroObject>().FirstOrDefault();
      string txt = "_x0000_s" + bounds.ZOrder;

      if(cNvPrProperties != null)
        cNvPrProperties.ShapeIdText = txt;

      binding.ShapeSettings.ShapeId = bounds.ZOrder;
      binding.ShapeSettings.Name = forShape.Name;
      binding.Drawing.ObjectName = txt;
      binding.Drawing.OriginalName = null;
    }

    public IButton AddButton(double left, double top, double width, double height)
    {
      return AddControl<ButtonControl>(left, top, width, height);
    }

    public ICheckBox AddCheckBox(double left, double top, double width, double height)
    {
      return AddControl<CheckBoxControl>(left, top, width, height);
    }

    public int IndexOf(IControl control)
    {
      // A control that is not a ControlBase becomes null here and so yields -1.
      return controls.IndexOf(control as ControlBase);
    }

    public IDropDown AddDropDown(double left, double top, double width, double height)
    {
      return AddControl<DropDownControl>(left, top, width, height);
    }

    public void Rename(ControlBase control, string newName)
    {
      // Because the comparer ignores case, a change of case alone, such as 'Button 1' to 'button
      // 1', returns here and renames nothing.
      if(controlsByName.Comparer.Equals(control.Name, newName))
        return;

      // The new name is checked before the old one is removed, so a clash throws with the index
      // unchanged.
      if(controlsByName.ContainsKey(newName))
        throw new InvalidOperationException("The new name already exists.");

      if(controlsByName.Remove(control.Name) == false)
        throw new InvalidOperationException("The old name was not found.");

      controlsByName[newName] = control;
      GrapeCity.Documents.Excel.Drawing.OOModels.BodyModel nvSpPr = control.ControlModel.ShapeModel.NonVisualShape.Body;
      nvSpPr.Name = newName;

      if(control.ControlModel.Drawing.OriginalName == null)
      {
        /*
         * xlsx has ockd.cNvPr.name which specifies the object name(user visible object name).
         * In addition to this, it has ockd.cNvPr.id which serves as a unique id to identify
         * the obj in xlsx.
         * Initially, the same value is specified in above 2 attributes when generating
         * control xml.
         * When the control name is udpated by user, we just update the 2 attributes.
         * BUT, xlsx specification doesn't demand it.
         * fls case, I can see 2 entries in ockd.cNvPr :
         *  1. id="18" name="Control ID".
         *  2. id="1025" original-name="_x0000_s1025" name="Group Box 161Group Box 161".
         * Therefore, just don't update ockd.cNvPr.id corresponding to ockd.cNvPr.name.
         * And If Form control has original-name attribute, we just update original-name
         * attribute. (Emulating ms's behaivor)
         */

        string origName = control.ControlModel.Drawing.ObjectName;
        control.ControlModel.Drawing.OriginalName = origName;
      }

      // Spaces in the object name are encoded, so 'My Button' becomes 'My_x0020_Button'; the shape
      // setting and the drawing shape keep the plain name.
      control.ControlModel.Drawing.ObjectName = newName.Replace(" ", "_x0020_");
      control.ControlModel.ShapeSettings.Name = newName;
      control.DrawingShape.Name = newName;
    }

    /// <summary>
    /// Drops the control from the name index, the list, the registry and the group manager, in that
    /// order.
    /// </summary>
    public void RemoveControl(ControlBase control)
    {
      controlsByName.Remove(control.Name);
      controls.Remove(control);
      registry.RemoveFormControl(control.ControlModel);
      LayoutManager.UnregisterControl(control);
    }

    public IGroupBox AddGroupBox(double left, double top, double width, double height)
    {
      GroupBoxControl result = AddControl<GroupBoxControl>(left, top, width, height);
      // Group boxes and option buttons added here are passed to the group manager with true, while
      // BuildOptionGroups passes false for loaded ones.
      LayoutManager.AddGroupBox(result, true);
      return result;
    }

    public ILabel AddLabel(double left, double top, double width, double height)
    {
      return AddControl<LabelControl>(left, top, width, height);
    }

    public IListBox AddListBox(double left, double top, double width, double height)
    {
      return AddControl<ListBoxControl>(left, top, width, height);
    }

    public IOptionButton AddOptionButton(double left, double top, double width, double height)
    {
      OptionButtonControl result = AddControl<OptionButtonControl>(left, top, width, height);
      LayoutManager.AssignToGroup(result, true, false);
      return result;
    }

    public IScrollBar AddScrollBar(double left, double top, double width, double height)
    {
      return AddControl<ScrollBarControl>(left, top, width, height);
    }

    public ISpinner AddSpinner(double left, double top, double width, double height)
    {
      return AddControl<SpinnerControl2>(left, top, width, height);
    }

    public IEnumerator<IControl> GetEnumerator()
    {
      return ((IEnumerable<IControl>)controls).GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return controls.GetEnumerator();
    }

    public void Clear()
    {
      // Walks from the last index so that, if Delete removes the control from this collection, the
      // indices still to visit keep pointing at the right controls.
      for(int i = Count - 1; i >= 0; i--)
      {
        this[i].Delete();
      }
    }

    /// <summary>
    /// Puts the button last in the list, so its IndexOf becomes Count - 1 and enumeration yields it
    /// last.
    /// </summary>
    public void MoveToEnd(OptionButtonControl control)
    {
      controls.Remove(control);
      controls.Add(control);
    }

    /// <summary>
    /// Set only by BuildOptionGroups, which replaces it each time.
    /// </summary>
    public OptionButtonGroupManager LayoutManager
    {
      get
      {
        return groupManager;
      }

      private set
      {
        groupManager = value;
      }
    } 
  }
}

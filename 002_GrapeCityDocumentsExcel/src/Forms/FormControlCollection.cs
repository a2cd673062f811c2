/*
 * Keeps the form controls of one worksheet in a list that fixes their order and index, plus a
 * dictionary that finds them by name ignoring case, and keeps both in step with the drawing
 * sheet's control records and the worksheet's shapes. The constructor turns each stored
 * ControlProperties record into a typed control, links it to its shape by shape id, then builds a
 * ControlLayout that puts option buttons under group boxes. The Add methods go through AddControl,
 * which picks a free name and shape id, records the properties and creates the shape. Group boxes
 * and option buttons are then also registered with the layout. Renames and removals must go
 * through this collection so the name dictionary stays correct.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using GrapeCity.Documents.Excel.Drawing;
using GrapeCity.Documents.Excel.Drawing.OOModels;
using Microsoft.Extensions.Logging;

namespace GrapeCity.Documents.Excel.Forms;

internal class FormControlCollection : IControlCollection, IReadOnlyList<IControl>, IEnumerable<IControl>, IEnumerable, IReadOnlyCollection<IControl>
{
	private readonly IDrawingSheet drawingSheet;

	private readonly IWorksheet worksheet;

	/// <summary>
	/// Built by BuildLayout and replaced with a new instance on every RefreshLayout.
	/// </summary>
	private ControlLayout layout;

	private static readonly ILogger logger = AppLogger.CreateLogger<FormControlCollection>();

	private readonly List<FormControl2> controls = new List<FormControl2>();

	/// <summary>
	/// Names are unique ignoring case, so "Button 1" and "BUTTON 1" are one key; every control in
	/// controls is listed here under its current Name.
	/// </summary>
	private readonly Dictionary<string, FormControl2> controlsByName = new Dictionary<string, FormControl2>((IEqualityComparer<string>?)StringComparer.OrdinalIgnoreCase);

	public IControl this[string name]
	{
		get
		{
			// An unknown name leaves value null, so the indexer returns null instead of throwing.
			controlsByName.TryGetValue(name, out var value);
			return value;
		}
	}

	public IControl this[int index] => controls[index];

	public int Count => controls.Count;

	public IWorksheet Worksheet => worksheet;

	public ControlLayout Layout
	{
		get
		{
			return layout;
		}
		private set
		{
			layout = value;
		}
	}

	public FormControlCollection(IWorksheet worksheet, IDrawingSheet drawingSheet)
	{
		this.worksheet = worksheet;
		this.drawingSheet = drawingSheet;
		// When two records share a name ignoring case, only the first is kept, and the later ones
		// are added to neither list.
		foreach (ControlProperties item in drawingSheet.FormControlsHistory)
		{
			FormControl2 val = CreateControl(item);
			if (!controlsByName.ContainsKey(val.Name))
			{
				controls.Add(val);
				controlsByName.Add(val.Name, val);
			}
		}
		BuildLayout();
	}

	private void BuildLayout()
	{
		Layout = new ControlLayout(this);
		// All group boxes are registered before any option button is assigned, so every assignment
		// sees the full set of groups.
		foreach (GroupBoxControl item in controls.OfType<GroupBoxControl>())
		{
			Layout.AddGroupBox(item, false);
		}
		foreach (OptionButtonControl item2 in controls.OfType<OptionButtonControl>())
		{
			Layout.AssignToGroup(item2, false, false);
		}
		Layout.RefreshLinkedCells();
		Layout.RecalculateSelections();
	}

	public void RefreshLayout()
	{
		// The old layout is cleared before a fresh one is built from the current controls list.
		Layout.Clear();
		BuildLayout();
	}

	private FormControl2 CreateControl(ControlProperties properties)
	{
		FormControl2 val = null;
		// An unrecognized control type throws ArgumentException, which ends the constructor for
		// the whole sheet.
		switch (properties.ControlPr.LayoutOptions)
		{
		case FormControlPrType.Button:
			val = new ButtonControl();
			break;
		case FormControlPrType.Radio:
			val = new OptionButtonControl();
			break;
		case FormControlPrType.GBox:
			val = new GroupBoxControl();
			break;
		case FormControlPrType.Label:
			val = new LabelControl();
			break;
		case FormControlPrType.Scroll:
			val = new ScrollBarControl();
			break;
		case FormControlPrType.Drop:
			val = new DropDownControl();
			break;
		case FormControlPrType.CheckBox:
			val = new CheckBoxControl();
			break;
		case FormControlPrType.Spin:
			val = new SpinnerControl2();
			break;
		case FormControlPrType.List:
			val = new ListBoxControl();
			break;
		default:
			throw new ArgumentException("Unknown ctrlProp.ObjectType : " + properties.ControlPr.LayoutOptions);
		}
		val.Properties = properties;
		val.Collection = this;
		// Links the control to the form-control shape whose ShapeId matches the record; if none
		// matches, Shape is left unset.
		foreach (Shape2 shape in ((WorksheetImpl)Worksheet).SheetDataAccess.Shapes)
		{
			if (shape.Type == ShapeType.FormControl && shape.ShapeId == properties.ShapeInfo.ShapeId)
			{
				val.Shape = (DrawingShape)(object)shape;
				val.Shape.Initialize();
				break;
			}
		}
		return val;
	}

	private int GetNextShapeId()
	{
		ShapeCollection shapes = ((WorksheetImpl)Worksheet).SheetDataAccess.Shapes;
		// Candidates start at (sheet index + 1) * 1024 + 1, so sheet 0 first tries 1025 and sheet
		// 2 first tries 3073; the first id with no shape is returned.
		for (int i = (Worksheet.Index + 1) * 1024 + 1; i < int.MaxValue - 1; i++)
		{
			if (shapes.FindShapeById(i) == null)
			{
				return i;
			}
		}
		throw new InvalidOperationException("Shape count exceeded the max count limit.");
	}

	private string GetNextNameIndex(string baseName)
	{
		ShapeCollection shapes = ((WorksheetImpl)Worksheet).SheetDataAccess.Shapes;
		// Starts at Count + 1 and returns only the number: with two controls and base name
		// "Button", it tries "Button 3", then "Button 4" if that is taken, and returns "3" or "4".
		// A GUID string is returned if the loop finds nothing.
		for (int i = controls.Count + 1; i < int.MaxValue - 1; i++)
		{
			string name = baseName + " " + i.ToString();
			if (shapes.FindShapeByName(name) == null)
			{
				return i.ToString(CultureInfo.InvariantCulture);
			}
		}
		return Guid.NewGuid().ToString();
	}

	/// <summary>
	/// Requires Worksheet to be a WorksheetImpl. Name holds the number from GetNextNameIndex and
	/// ZOrder holds the new shape id. With a template, a clone is retargeted to these values by
	/// ApplyShapeInfo; otherwise the builder makes all four parts. The name dictionary is filled
	/// last, and its Add throws on a name already present ignoring case.
	/// </summary>
	internal T AddControl<T>(double left, double top, double width, double height, ControlProperties? template = null) where T : FormControl2, new()
	{
		T val = new T
		{
			Collection = this
		};
		ShapeBuilder builder = val.CreateBuilder();
		ShapeBounds bounds = new ShapeBounds
		{
			Height = height,
			Left = left,
			Top = top,
			Width = width,
			Name = GetNextNameIndex(builder.BaseName()),
			ZOrder = GetNextShapeId()
		};
		DrawingShape shape;
		if (template != null)
		{
			ControlProperties copy = template.Clone();
			ApplyShapeInfo(builder, bounds, copy);
			val.Properties = copy;
		}
		else
		{
			val.Properties = new ControlProperties(builder.BuildAnchor(bounds), builder.BuildControlPr(bounds), builder.BuildClientShape(bounds), builder.BuildShapeInfo(bounds));
		}
		// Puts the properties in the drawing sheet's control records; RemoveControl below takes
		// them out again.
		drawingSheet.AddControl(val.Properties);
		controls.Add(val);
		ShapeCollection shapes = ((WorksheetImpl)Worksheet).SheetDataAccess.Shapes;
		shape = new DrawingShape((Worksheet2)((WorksheetImpl)Worksheet).SheetDataAccess, val.Properties, bounds);
		shapes.AddExistingShape(shape);
		val.Shape = shape;
		controlsByName.Add(val.Name, val);
		return val;
	}

	private static void ApplyShapeInfo(ShapeBuilder builder, ShapeBounds bounds, ControlProperties properties)
	{
		// Gives the cloned template its own identity. With base "Check Box", name "4" and ZOrder
		// 1030, the shape becomes "Check Box 4" with id 1030 and client id "_x0000_s1030".
		// OriginalName is cleared so a later rename records this new id.
		ShapeNonVisualProps props = properties.Anchor.Content.Shape.NonVisualProps;
		props.Id = bounds.ZOrder;
		props.Name = builder.BaseName() + " " + bounds.Name;
		ClientDataModel clientData = props.Extensions.Items.OfType<ClientDataModel>().FirstOrDefault();
		string shapeId = "_x0000_s" + bounds.ZOrder;
		if (clientData != null)
		{
			clientData.ShapeId = shapeId;
		}
		properties.ShapeInfo.ShapeId = bounds.ZOrder;
		properties.ShapeInfo.Name = props.Name;
		properties.ClientShape.Id = shapeId;
		properties.ClientShape.OriginalName = null;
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
		return controls.IndexOf(control as FormControl2);
	}

	public IDropDown AddDropDown(double left, double top, double width, double height)
	{
		return AddControl<DropDownControl>(left, top, width, height);
	}

	public void RenameControl(FormControl2 control, string newName)
	{
		// Uses the dictionary's comparer, so a change of case only, such as "Button 1" to "button
		// 1", returns without renaming anything.
		if (controlsByName.Comparer.Equals(control.Name, newName))
		{
			return;
		}
		if (controlsByName.ContainsKey(newName))
		{
			throw new InvalidOperationException("The new name already exists.");
		}
		if (!controlsByName.Remove(control.Name))
		{
			throw new InvalidOperationException("The old name was not found.");
		}
		controlsByName[newName] = control;
		control.Properties.Anchor.Content.Shape.NonVisualProps.Name = newName;
		// OriginalName keeps the client id from before the first rename only; later renames leave
		// it alone.
		if (control.Properties.ClientShape.OriginalName == null)
		{
			string originalId = control.Properties.ClientShape.Id;
			control.Properties.ClientShape.OriginalName = originalId;
		}
		// Spaces are written as _x0020_, so "Check Box 3" becomes "Check_x0020_Box_x0020_3".
		control.Properties.ClientShape.Id = newName.Replace(" ", "_x0020_");
		control.Properties.ShapeInfo.Name = newName;
		control.Shape.Name = newName;
	}

	public void RemoveControl(FormControl2 control)
	{
		// Takes the control out of both lookups, the drawing sheet's records and the layout.
		controlsByName.Remove(control.Name);
		controls.Remove(control);
		drawingSheet.RemoveControl(control.Properties);
		Layout.UnregisterControl(control);
	}

	public IGroupBox AddGroupBox(double left, double top, double width, double height)
	{
		GroupBoxControl groupBox = AddControl<GroupBoxControl>(left, top, width, height);
		// Unlike the plain Add methods, the new group box is also registered with the current
		// layout.
		Layout.AddGroupBox(groupBox, true);
		return groupBox;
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
		OptionButtonControl optionButton = AddControl<OptionButtonControl>(left, top, width, height);
		// The new option button is assigned to a group in the current layout straight away.
		Layout.AssignToGroup(optionButton, true, false);
		return optionButton;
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
		return (IEnumerator<IControl>)controls.GetEnumerator();
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return ((IEnumerable)controls).GetEnumerator();
	}

	public void Clear()
	{
		// Counts down so the indexes still to be visited stay valid if Delete removes its control
		// from this list.
		for (int num = Count - 1; num >= 0; num--)
		{
			this[num].Delete();
		}
	}

	public DrawingAnchor ImportControl(DrawingAnchor anchor, SeriesFormatting options, List<JsonError> errors)
	{
		string t = options.Format.ControlType;
		// A type that does not parse is logged and added to errors, and the passed anchor is
		// returned unchanged with no control added.
		if (!Enum.TryParse<FormControlPrType>(t, out var result))
		{
			string text = "Control type '" + t + "' is of an unsupported type.";
			logger.LogWarning(text);
			errors.Add(new InvalidJsonError(text));
			return anchor;
		}
		switch (result)
		{
		case FormControlPrType.Button:
			// Each import starts as a 100 by 100 control at 0,0, and LoadControl then applies the
			// anchor and options to it.
			LoadControl(AddControl<ButtonControl>(0.0, 0.0, 100.0, 100.0), anchor, options, errors);
			break;
		case FormControlPrType.Radio:
			LoadControl(AddControl<OptionButtonControl>(0.0, 0.0, 100.0, 100.0), anchor, options, errors);
			break;
		case FormControlPrType.GBox:
			LoadControl(AddControl<GroupBoxControl>(0.0, 0.0, 100.0, 100.0), anchor, options, errors);
			break;
		case FormControlPrType.Label:
			LoadControl(AddControl<LabelControl>(0.0, 0.0, 100.0, 100.0), anchor, options, errors);
			break;
		case FormControlPrType.Scroll:
			LoadControl(AddControl<ScrollBarControl>(0.0, 0.0, 100.0, 100.0), anchor, options, errors);
			break;
		case FormControlPrType.Drop:
			LoadControl(AddControl<DropDownControl>(0.0, 0.0, 100.0, 100.0), anchor, options, errors);
			break;
		case FormControlPrType.CheckBox:
			LoadControl(AddControl<CheckBoxControl>(0.0, 0.0, 100.0, 100.0), anchor, options, errors);
			break;
		case FormControlPrType.Spin:
			LoadControl(AddControl<SpinnerControl2>(0.0, 0.0, 100.0, 100.0), anchor, options, errors);
			break;
		case FormControlPrType.List:
			LoadControl(AddControl<ListBoxControl>(0.0, 0.0, 100.0, 100.0), anchor, options, errors);
			break;
		default:
			throw new NotSupportedException("Internal error: Unhandled FormControlPrType " + (int)result);
		}
		// Returns the last anchor of the drawing sheet's DrawingObjects instead of the passed one
		// and removes it from that list; the new control stays in this collection.
		IList<DrawingAnchor> drawingObjects = drawingSheet.DrawingObjects;
		DrawingAnchor result2 = drawingObjects[drawingObjects.Count - 1];
		drawingObjects.RemoveAt(drawingObjects.Count - 1);
		return result2;
	}

	private void LoadControl(IControl control, DrawingAnchor anchor, SeriesFormatting options, List<JsonError> errors)
	{
		((FormControl2)control).LoadFrom(new ControlLoadArgs(anchor, options, errors));
	}

	/// <summary>
	/// Only reorders controls, so the option button gets the last index and is enumerated last;
	/// names and layout are untouched.
	/// </summary>
	public void MoveToEnd(OptionButtonControl optionButton)
	{
		controls.Remove(optionButton);
		controls.Add(optionButton);
	}
}

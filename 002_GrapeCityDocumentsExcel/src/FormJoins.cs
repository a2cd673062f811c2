// The sheet's form control list of the model the sheet builds (FormControlCollection, made by
// WorksheetImpl.Controls over the sheet's IDrawingSheet) names the classes of the control family
// that stands (ControlCollection's) by another version's names:
// - a control: FormControl2 (Name, the collection it is in, its shape, its builder), the base every
//   control derives from, ControlBase (FormControl2<TControl, TInterface> : ControlBase);
// - the option groups: ControlLayout (AddGroupBox, AddOptionButton, UpdateGroups, UpdateStates,
//   Reset, RemoveControl), the manager of the group boxes and their option buttons,
//   OptionButtonGroupManager (AddGroupBox, AssignToGroup, RefreshLinkedCells,
//   RecalculateSelections, Clear, UnregisterControl);
// - the maker of a new control's parts: ShapeBuilder (BaseName, BuildAnchor, BuildControlPr,
//   BuildClientShape, BuildShapeInfo), a control's peer ControlPeer (GetDefaultName,
//   BuildShapeModel, CreateControlProperties, CreateVmlShapeModel, CreateControlPart).
global using FormControl2 = GrapeCity.Documents.Excel.Forms.ControlBase;
global using ControlLayout = GrapeCity.Documents.Excel.Forms.OptionButtonGroupManager;
global using ShapeBuilder = GrapeCity.Documents.Excel.Forms.ControlPeer;

// The controls of the other version's collection reach the sheet they stand on as DrawingSheetHost
// ('(DrawingSheetHost)controls.Worksheet': the sheet the controls' collection was made for): it is
// the public sheet, WorksheetImpl.
global using DrawingSheetHost = GrapeCity.Documents.Excel.WorksheetImpl;

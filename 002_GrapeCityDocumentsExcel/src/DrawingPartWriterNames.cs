// The drawing part writer (DrawingPartWriter.cs/.2.cs) names a blip (a:blip: its picture data an and
// relationship id ap) BlipProperties, and an element of an extension list (ExtensionList.b) BlipEffectBase:
// they are BlipProperties and BlipFillItem.
global using BlipProperties = GrapeCity.Documents.Excel.Drawing.OOModels.BlipProperties;
global using BlipEffectBase = GrapeCity.Documents.Excel.Drawing.OOModels.BlipFillItem;

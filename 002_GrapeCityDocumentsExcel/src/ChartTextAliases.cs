global using LabeledItem = GrapeCity.Documents.Excel.Drawing.OOModels.CachedValue;

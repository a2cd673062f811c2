global using BlipEffectBase = GrapeCity.Documents.Excel.Drawing.OOModels.BlipFillItem;

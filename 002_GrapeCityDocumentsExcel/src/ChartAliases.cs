// The chart and part readers of one version name the reader context (unknown properties and
// unexpected tokens are noted there and skipped) ChartReadContext; it is AutoIo.ReaderContext.
global using ChartReadContext = GrapeCity.Documents.Excel.AutoIo.ReaderContext;

/*
 * Bundles a style key, an enabled flag, an X/Y pair of doubles and a cell range into one value.
 * Its Equals and GetHashCode cover all five fields, so two entries match only when every field
 * matches.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace GrapeCity.Documents.Excel
{
internal class RegionEntry
{
private NamedStyleEntry key;

private bool isEnabled;

private double x;

private double y;

private CellRange region;

public NamedStyleEntry Key
{
get
{
return key;
}
set
{
key = value;
}
}

public bool IsEnabled
{
get
{
return isEnabled;
}
set
{
isEnabled = value;
}
}

public double X
{
get
{
return x;
}
set
{
x = value;
}
}

public double Y
{
get
{
return y;
}
set
{
y = value;
}
}

public CellRange Region
{
get
{
return region;
}
set
{
region = value;
}
}

public override bool Equals(object obj)
{
if (obj is RegionEntry)
{
RegionEntry other = (RegionEntry)obj;
if (EqualityComparer<NamedStyleEntry>.Default.Equals(Key, other.Key) && IsEnabled == other.IsEnabled && X == other.X && Y == other.Y)
{
return Region.Equals(other.Region);
}
return false;
}
return false;
}

public override int GetHashCode()
{
// Mixes the same five fields that Equals compares, multiplying by a fixed factor between steps, so
// equal entries always hash alike.
return ((((unchecked(931835889 * -1521134295) + EqualityComparer<NamedStyleEntry>.Default.GetHashCode(Key)) * -1521134295 + IsEnabled.GetHashCode()) * -1521134295 + X.GetHashCode()) * -1521134295 + Y.GetHashCode()) * -1521134295 + Region.GetHashCode();
}
}
}

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The system colours a DrawingML a:sysClr names (its val attribute), in the order of the
    /// file format's list; the readers parse the file's value as it is. Two of the file's names,
    /// "3dDkShadow" and "3dLight", begin with a digit and cannot be member names: they stand here
    /// as _3dDkShadow and _3dLight, which the readers' case-sensitive parse does not match.
    /// </summary>
    internal enum SystemColorName
    {
        scrollBar,
        background,
        activeCaption,
        inactiveCaption,
        menu,
        window,
        windowFrame,
        menuText,
        windowText,
        captionText,
        activeBorder,
        inactiveBorder,
        appWorkspace,
        highlight,
        highlightText,
        btnFace,
        btnShadow,
        grayText,
        btnText,
        inactiveCaptionText,
        btnHighlight,
        _3dDkShadow,
        _3dLight,
        infoText,
        infoBk,
        hotLight,
        gradientActiveCaption,
        gradientInactiveCaption,
        menuHighlight,
        menuBar,
    }
}

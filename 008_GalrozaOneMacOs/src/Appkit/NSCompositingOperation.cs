namespace GalrozaOne.MacOs.Appkit
{
    /// <summary>
    /// Each value must equal its native constant, because DrawAtPoint receives the number cast to
    /// ulong. Renumbering or inserting members would silently select a different blending mode in
    /// native drawing code.
    /// </summary>
    public enum NSCompositingOperation : ulong
    {
        NSCompositingOperationClear = 0,
        NSCompositingOperationCopy = 1,
        NSCompositingOperationSourceOver = 2,
        NSCompositingOperationSourceIn = 3,
        NSCompositingOperationSourceOut = 4,
        NSCompositingOperationSourceAtop = 5,
        NSCompositingOperationDestinationOver = 6,
        NSCompositingOperationDestinationIn = 7,
        NSCompositingOperationDestinationOut = 8,
        NSCompositingOperationDestinationAtop = 9,
        NSCompositingOperationXOR = 10,
        NSCompositingOperationPlusDarker = 11,
        NSCompositingOperationPlusLighter = 12,
        NSCompositingOperationMultiply = 13,
        NSCompositingOperationScreen = 14,
        NSCompositingOperationOverlay = 15,
        NSCompositingOperationDarken = 16,
        NSCompositingOperationLighten = 17,
        NSCompositingOperationColorDodge = 18,
        NSCompositingOperationColorBurn = 19,
        NSCompositingOperationSoftLight = 20,
        NSCompositingOperationHardLight = 21,
        NSCompositingOperationDifference = 22,
        NSCompositingOperationExclusion = 23,
        NSCompositingOperationHue = 24,
        NSCompositingOperationSaturation = 25,
        NSCompositingOperationColor = 26,
        NSCompositingOperationLuminosity = 27
    }
}

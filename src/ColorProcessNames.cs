/*
 * Enumerations naming the kinds of data a display layout color is driven by and the ways a color
 * can be interpolated or matched.
 */
using System;

public enum DisplayLayoutColorDataType
{
    Bool,
    Float,
    String,
    BackendControl
}
public enum DisplayLayoutColorInterpType
{
    DEFAULT,
    NORMALIZEDLINEAR,
    COLORSTRINGMATCH,
    COLORFLOATMATCH
}

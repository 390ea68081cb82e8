/*
 * A view model addressed by string parameter names: text values to get and set, actions,
 * rectangles and integer vectors.
 */
using UnityEngine;

public interface IViewModel
{
    string GetValue(string parameter);
    void SetValue(string parameter, string value);
    void DoAction(string parameter);
    Rect GetRectangle(string parameter);
    void SetRectangle(string parameter, Rect value);
    Vector2Int GetVector2(string parameter);
    void SetVector2(string parameter, Vector2Int value);
}

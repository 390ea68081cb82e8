/*
 * Base for UI components bound to a view model under the string key in ID. The view model comes
 * from OverrideViewModel when that is set, else from the nearest IViewModel on this object or an
 * ancestor. The bound properties fall back to empty defaults when there is no view model. Each
 * enable calls RefreshUI, so subclasses redraw from the current bound value.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public abstract class Binder_Base : MonoBehaviour
{
    public string ID;
    public GameObject OverrideViewModel;
    public IViewModel _viewModel;
    public string BoundValue
    {
        get
        {
            if (ViewModel == null) return "";
            return ViewModel.GetValue(ID);
        }
        set
        {
            if (ViewModel == null) return;
            ViewModel.SetValue(ID, value);
        }
    }

    public Rect BoundRectangle
    {
        get
        {
            if (ViewModel == null) return new Rect(0, 0, 0, 0);
            return ViewModel.GetRectangle(ID);
        }
        set
        {
            if (ViewModel == null) return;
            ViewModel.SetRectangle(ID, value);
        }
    }

    public Vector2Int BoundVector
    {
        get
        {
            if (ViewModel == null) return new Vector2Int(0, 0);
            return ViewModel.GetVector2(ID);
        }
        set
        {
            if (ViewModel == null) return;
            ViewModel.SetVector2(ID, value);
        }
    }

    public void DoAction()
    {
        ViewModel.DoAction(ID);
    }

    private static IViewModel GetViewModelRecursive(Transform t)
    {
        if (t == null) return null;
        var viewModel = t.GetComponent<IViewModel>();
        if (viewModel != null) return viewModel;
        return GetViewModelRecursive(t.parent);
    }

    /// <summary>
    /// OverrideViewModel is read again on every access and wins over any value assigned through the
    /// setter. Otherwise the first view model found is cached, and a failed search repeats on the
    /// next access.
    /// </summary>
    internal IViewModel ViewModel
    {
        get
        {
            if(OverrideViewModel!=null)
            {
                _viewModel = OverrideViewModel.GetComponent<IViewModel>();
            }

            if (_viewModel == null)
            {
                _viewModel = GetViewModelRecursive(transform);
            }

            return _viewModel;
        }
        set
        {
            _viewModel = value;
        }
    }

    public abstract void RefreshUI();

    public virtual void OnEnable()
    {
        RefreshUI();
    }
}

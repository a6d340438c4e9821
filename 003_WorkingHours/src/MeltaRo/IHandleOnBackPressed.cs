/*
 * Lets a component take over a back press, receiving the dispatching callback.
 */
namespace MeltaRo;
internal interface IHandleOnBackPressed
{
    void HandleOnBackPressed(MyOnBackPressedCallback sender);
}

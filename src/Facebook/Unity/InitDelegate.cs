/*
 * Parameterless, void callback signature that carries no result data.
 */
namespace Facebook.Unity
{
    public delegate void InitDelegate();
}

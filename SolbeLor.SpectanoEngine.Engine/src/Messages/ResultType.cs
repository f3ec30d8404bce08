
/*
 * SendNext and SendFromStart have explicit values 0 and 1, so their numbers stay fixed.
 */
namespace SolbeLor.SpectanoEngine.Engine.Messages
{
    //  Enums
    public enum ResultType
    {
        SendNext = 0,
        SendFromStart = 1,
    }
}

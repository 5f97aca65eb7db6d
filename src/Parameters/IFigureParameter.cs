namespace CadMath2D.Parameters
{
    /// <summary>
    /// 図形パラメータの共通型
    /// </summary>
    public interface IFigureParameter
    {
    }
}

namespace Ralbevel.Mvvm
{
    /// <summary>
    /// An action that can be run with an untyped parameter.
    /// </summary>
    public interface IExecuteWithObject
    {
        void ExecuteWithParameter(object parameter);
    }
}

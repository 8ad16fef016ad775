namespace CalroMex.Services
{
    public interface IForceKeyboardDismissalService
    {
        void DismissKeyboard();
    }
}

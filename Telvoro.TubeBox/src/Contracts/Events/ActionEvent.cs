namespace Telvoro.TubeBox.Contracts.Events
{
    /// <summary>
    /// Names an action and its parameters; Parameter is null when none are given.
    /// </summary>
    public class ActionEvent
    {
        public ActionEvent(string action)
        {
            Action = action;
        }

        public ActionEvent(string action, params object[] parameter)
        {
            Action = action;
            Parameter = parameter;
        }

        public string Action { get; private set; }

        public object[] Parameter { get; private set; }
    }
}

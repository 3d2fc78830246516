namespace MagnuM
{
    /// <summary>
    /// информация о пользователе системы, используется для работы с сервисом трекинга
    /// получается при входе в систему 
    /// </summary>
    public class UserNavi
    {
        /// <summary>
        /// Both values are stored as given; an empty token makes the map skip the track request.
        /// </summary>
        public UserNavi(string login, string accesToket)
        {
            Login = login;
            AccesTocken = accesToket;
        }
        public string Login { get; set; }
        public string AccesTocken { get; set; }
    }
}

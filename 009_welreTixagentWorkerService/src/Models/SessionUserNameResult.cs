namespace welreTix.agent_WorkerService.Models
{
    public class SessionUserNameResult
    {
        public string? UserName { get; set; }
        public string? DomainName { get; set; }

        public bool Success => !string.IsNullOrWhiteSpace(UserName);

        public string FullName
        {
            get
            {
                if (string.IsNullOrWhiteSpace(UserName))
                    return string.Empty;

                if (string.IsNullOrWhiteSpace(DomainName))
                    return UserName;

                return $@"{DomainName}\{UserName}";
            }
        }
    }
}

namespace SAVersionInfo
{

    static class SAVersionInfo
    {
        public const string fileVesion = "12.0.191.0";
        public const string copyright = @"Copyright © 2006-2021 Contoso Labs";
    }
}

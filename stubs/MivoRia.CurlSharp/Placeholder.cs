namespace MivoRia.CurlSharp { internal class Placeholder {} }

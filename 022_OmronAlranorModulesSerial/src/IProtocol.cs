namespace Omron.Alranor.Modules.Serial
{
    public interface IProtocol
    {
        string Name{get;}

        /// <summary>
        /// 通信プロトコルで使用されている電文中のsequential IDを生成する
        /// </summary>
        int GenerateSequentialID();

        /// <summary>
        /// 通信プロトコルで使用されている電文の特定の場所に対してsequential IDを設定する
        /// </summary>
        /// <param name="request">sequential IDを設定する電文のバッファ</param>
        /// <param name="id">sequential ID</param>
        /// <returns>sequential IDを設定した後の電文のバッファ</returns>
        byte[] SetSequentialID( byte[] request, int id );

        /// <summary>
        /// 通信プロトコルで使用されている電文から、sequential IDを取得する
        /// </summary>
        /// <param name="respose">sequential IDを取得する電文のバッファ</param>
        /// <returns>取得したsequential ID</returns>
        int GetSequentialID( byte[] respose );
    }
}

namespace GalvaRio.IO
{
    /// <summary>
    /// All file arguments are full paths including the extension. CopyDirectory recurses into
    /// subfolders unless copySubDirs is false. ExistFile with checkSize also treats a zero-byte
    /// file as missing. GetFileSize reports bytes as an int, so sizes above int.MaxValue (about 2
    /// GiB) cannot be represented.
    /// </summary>
    public interface IFileManager
    {
        /// <summary>
        /// 保存指定内容到指定文件夹
        /// </summary>
        /// <param name="content">要保存的内容</param>
        /// <param name="fullFilePath">要保存的目标文件全名</param>
        void Save(string content, string fullFilePath);

        /// <summary>
        /// 保存指定内容到指定文件夹
        /// </summary>
        /// <param name="content">要保存的内容</param>
        /// <param name="fullFilePath">要保存的目标文件全名</param>
        void Save(byte[] content, string fullFilePath);
        
        /// <summary>
        /// 读取指定文件
        /// </summary>
        /// <param name="fullFilePath">指定文件全名，带后缀</param>
        /// <returns></returns>
        string LoadFileText(string fullFilePath);

        /// <summary>
        /// 删除指定文件
        /// </summary>
        /// <param name="fullFilePath">指定文件全名，带后缀</param>
        void DeleteFile(string fullFilePath);

        /// <summary>
        /// 拷贝文件到目标文件夹
        /// </summary>
        /// <param name="oldFilePath">要复制的文件的完整路径，即包括文件名，带后缀</param>
        /// <param name="newFilePath">复制到的目标完整路径，即包括文件名，带后缀</param>
        void CopyFile(string oldFilePath, string newFilePath);

        /// <summary>
        /// 移动文件
        /// </summary>
        /// <param name="sourceFileName">移动前完整文件名</param>
        /// <param name="destFileName">移动后完整文件名</param>
        void MoveFile(string sourceFileName, string destFileName);

        /// <summary>      
        /// 拷贝文件夹到另一个目标文件夹路径中
        /// </summary>      
        /// <param name="sourceDirName">被复制的文件夹路径</param>      
        /// <param name="destDirName">复制到的目标文件夹路路径</param>      
        /// <param name="copySubDirs">是否递归拷贝文件夹中的子文件内容</param>
        void CopyDirectory(string sourceDirName, string destDirName, bool copySubDirs = true);

        /// <summary>
        /// 文件是否存在
        /// </summary>
        /// <param name="fullFilePath"></param>
        /// <param name="checkSize">额外检查文件内容大小是否为0即空文件</param>
        /// <returns></returns>
        bool ExistFile(string fullFilePath, bool checkSize = false);

        /// <summary>
        /// 获取指定文件大小(单位Byte)
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        int GetFileSize(string filePath);
    }
}

/*
 * Exposes a COM-visible object that page script can call, passing a JSON string straight to the
 * handler the host supplied when it built the object.
 */
namespace NPSReport
{
    /// <summary>
    /// 用于给网页使用的类
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Reflection.Obfuscation]
    public class JsCallManager
    {
        public JsCallManager(JsCallBack callBack)
        {
            onCallBack = callBack;
        }

        /// <summary>
        /// Set only by the constructor, so the handler can't be swapped later.
        /// </summary>
        private JsCallBack onCallBack;

        /// <summary>
        /// 用于给网页调用的方法，将网页中的json传给客户端
        /// </summary>
        /// <param name="json">json内容</param>
        [System.Reflection.Obfuscation]
        public void WSClientFunction(string json)
        {
            // A null handler makes calls from the page do nothing.
            if (onCallBack != null) onCallBack(json);
        }
    }

    /// <summary>
    /// 网页中json调用后的事件
    /// </summary>
    /// <param name="json">json内容</param>
    public delegate void JsCallBack(string json);
}

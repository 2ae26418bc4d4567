/*
 * Wraps one save of a data object in a Job whose ThreadFunction writes it: a plain Save when the
 * key is empty, and SaveWithEncrypt with the key otherwise.
 */
using Thread;
using Common;

namespace Data
{
    public class AwsObjectWriterJob : Job {

        protected AwsObjectBase object_;
        protected string path_;
        protected string key_;

        public AwsObjectWriterJob(AwsObjectBase obj, string path, string key = "") {
            this.object_ = obj;
            this.path_ = path;
            this.key_ = key;
        }

        protected override void ThreadFunction() {
            if (key_ == string.Empty || key_.Length <= 0) {
                object_.Save(path_);
            }else {
                object_.SaveWithEncrypt(path_, key_);
            }
        }
    }
}
